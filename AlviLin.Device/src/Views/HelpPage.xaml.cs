/*
 * Code-behind for a Xamarin.Forms page whose content comes wholly from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class HelpPage : ContentPage
    {
        public HelpPage()
        {
            InitializeComponent();
        }
    }
}
