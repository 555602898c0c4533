/*
 * Declares a task's id, name, sequence number and asset type filter.
 */
namespace AlviLin.DataDomain.Common.Models.Interface
{
    public interface ITask
    {
        long Id { get; set; }
        string Name { get; set; }
        int Sequence { get; set; }
        AssetType AssetTypeFilter { get; set; }
    }
}
