/*
 * Pairs one user id with one role id, with navigation properties to each side.
 */
namespace AlviLin.DataDomain.Common.Models.Identity
{
    public class AlviLinUserRole
    {
        public string AlviLinUserId { get; set; }
        public AlviLinUser AlviLinUser { get; set; }
        public string AlvilinRoleId { get; set; }
        public AlviLinRole AlviLinRole { get; set; }
    }
}
