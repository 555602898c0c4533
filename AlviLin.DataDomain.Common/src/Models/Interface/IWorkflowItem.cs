/*
 * Declares the same four members as ITask plus a method that returns the last item sequence
 * number.
 */
namespace AlviLin.DataDomain.Common.Models.Interface
{
    public interface IWorkflowItem
    {
        long Id { get; set; }
        string Name { get; set; }
        int Sequence { get; set; }
        AssetType AssetTypeFilter { get; set; }

        int GetLastItemSequenceNumber();
    }
}
