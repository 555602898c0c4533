/*
 * Code-behind for a page whose constructor only loads its compiled XAML layout, adding no logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AlviLin.Device.ViewModels;

namespace AlviLin.Device.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatabasePage : ContentPage
    {
        public DatabasePage()
        {
            InitializeComponent();
        }
    }
}
