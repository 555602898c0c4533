// Stands in for Telerik UI for Xamarin (ListViewTemplateCell), written from this app's callers: the root of
// a RadListView item template; the list shows its View.
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls.ListView
{
    /// <summary>Holds the View of one realised list item (ViewCell gives View and [ContentProperty("View")]).</summary>
    public class ListViewTemplateCell : ViewCell
    {
    }
}
