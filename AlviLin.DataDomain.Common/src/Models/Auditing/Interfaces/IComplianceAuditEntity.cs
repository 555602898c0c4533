/*
 * Adds one boolean, RequiredLongTerm, to the creator and modifier audit fields.
 */
namespace AlviLin.DataDomain.Common.Models.Auditing.Interfaces
{
    public interface IComplianceAuditEntity : IAuditEntity
    {
        bool RequiredLongTerm { get; set; }
    }
}
