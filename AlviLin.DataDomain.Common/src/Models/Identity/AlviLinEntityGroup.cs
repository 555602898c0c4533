using System;
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;

namespace AlviLin.DataDomain.Common.Models.Identity
{
    /// <summary>
    /// Links a group to an entity of any kind. AlviLinEntityType says which table AlviLinEntityId
    /// points into, since the id alone is ambiguous.
    /// </summary>
    public class AlviLinEntityGroup : IAuditEntity
    {
        public long Id { get; set; }
        public long AlviLinGroupId { get; set; }
        public long AlviLinEntityId { get; set; }
        public AlviLinEntityTypes AlviLinEntityType { get; set; }
        public long Flags { get; set; }

        public string CreatedBy { get; set; }
        public DateTime CreatedTime { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedTime { get; set; }
    }
}
