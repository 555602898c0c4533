using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device.Views
{
    /// <summary>
    /// Shown while a sync runs; the view model keeps SyncMessage up to date.
    /// </summary>
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class SyncModalPage : ContentPage
    {
        public SyncModalPage()
        {
            InitializeComponent();
        }
    }
}
