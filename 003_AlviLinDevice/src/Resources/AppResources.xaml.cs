using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device.Resources
{
    /// <summary>
    /// The application's resources: styles (with colours), converters, images and commands.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppResources : ResourceDictionary
    {
        public AppResources()
        {
            InitializeComponent();
        }
    }
}
