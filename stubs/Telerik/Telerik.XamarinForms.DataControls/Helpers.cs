// Stands in for Telerik UI for Xamarin (namespace Telerik.XamarinForms.DataControlsCommon.Helpers), written
// from this app's callers.
namespace Telerik.XamarinForms.DataControlsCommon.Helpers
{
    /// <summary>Keeps this namespace present: JobItemDataStore imports it and uses nothing from it.</summary>
    public static class DataControlsHelpersNamespace
    {
    }
}
