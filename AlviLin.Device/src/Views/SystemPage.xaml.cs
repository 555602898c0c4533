/*
 * Code-behind of a XAML content page; its constructor only loads the compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class SystemPage : ContentPage
    {
        public SystemPage()
        {
            InitializeComponent();
        }
    }
}
