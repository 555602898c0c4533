/*
 * Declares who created and last modified an entity and when, as paired user and time properties.
 */
using System;

namespace AlviLin.DataDomain.Common.Models.Auditing.Interfaces
{
    public interface IAuditEntity
    {
        string CreatedBy { get; set; }
        DateTime CreatedTime { get; set; }

        string ModifiedBy { get; set; }
        DateTime ModifiedTime { get; set; }
    }
}
