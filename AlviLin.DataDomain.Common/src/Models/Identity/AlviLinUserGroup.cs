/*
 * Join entity that ties one user, by its string Identity id, to one group, by its long id, with
 * navigations to both.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;

namespace AlviLin.DataDomain.Common.Models.Identity
{
    public class AlviLinUserGroup
    {
        public long AlviLinGroupId { get; set; }
        public AlviLinGroup AlviLinGroup { get; set; }
        public string AlviLinUserId { get; set; }
        public AlviLinUser AlviLinUser { get; set; }
    }
}
