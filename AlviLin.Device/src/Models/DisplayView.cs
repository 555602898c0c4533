/*
 * Describes how a list is grouped and sorted. A new instance groups by target date and sorts by
 * number, both in descending order.
 */
namespace AlviLin.Device.Models
{
    public class DisplayView
    {
        public bool IsDefault { get; set; }
        public string Name { get; set; } = "Default View";
        public string Description { get; set; } = "Default view of the user.";
        public string GroupBy { get; set; } = "Target Date";
        public string GroupBySortOrder { get; set; } = "desc";
        public string SortBy { get; set; } = "Number";
        public string SortByOrder { get; set; } = "desc";

    }
}
