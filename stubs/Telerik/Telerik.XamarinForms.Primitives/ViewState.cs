// Stands in for Telerik UI for Xamarin (group view state of the list view), written from this app's callers.
namespace Telerik.XamarinForms.Primitives
{
    /// <summary>Whether the groups of a list view are shown open (Expanded) or closed (Hidden).</summary>
    public enum ViewState
    {
        Expanded,
        Hidden
    }
}
