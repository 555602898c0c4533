/*
 * Declares a settable IsDeleted flag for entities.
 */
namespace AlviLin.DataDomain.Common.Sync
{
    public interface ISoftDelete
    {
        bool IsDeleted { get; set; }
    }
}
