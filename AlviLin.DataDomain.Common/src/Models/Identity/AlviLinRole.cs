/*
 * Identity role that adds a description and an IsInternal flag; the string constructor passes the
 * role name to IdentityRole.
 */
using Microsoft.AspNetCore.Identity;

namespace AlviLin.DataDomain.Common.Models.Identity
{
    public class AlviLinRole : IdentityRole
    {
        public AlviLinRole() : base() { }

        public AlviLinRole(string roleName) : base(roleName) { }

        public string Description { get; set; }

        public bool IsInternal { get; set; }
    }
}
