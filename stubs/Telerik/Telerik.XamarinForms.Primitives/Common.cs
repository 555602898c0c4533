// Stands in for Telerik UI for Xamarin (namespace Telerik.XamarinForms.Common and the namespaces the app
// imports without using a type from them), written from this app's callers.
namespace Telerik.XamarinForms.Common
{
    /// <summary>Order of a sort or group descriptor; the app stores its name ("Ascending"/"Descending").</summary>
    public enum SortOrder
    {
        Ascending,
        Descending
    }
}

namespace Telerik.XamarinForms.Common.DataGrid.Data
{
    /// <summary>Keeps this namespace present: MainPage.xaml.cs imports it and uses nothing from it.</summary>
    public static class DataGridDataNamespace
    {
    }
}
