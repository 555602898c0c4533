/*
 * Lists the map clustering strategies. Their values are 0, 1 and 2 in declared order.
 */
namespace AlviLin.Device.Foundation.MapClustering
{
    public enum ClusterAlgorithm
    {
        NonHierarchicalDistanceBased,
        GridBased,
        VisibleNonHierarchicalDistanceBased
    }
}
