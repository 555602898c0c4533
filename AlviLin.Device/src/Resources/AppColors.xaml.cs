using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device.Resources
{
    /// <summary>
    /// The app's colour keys; AppStyles merges it, so styles and pages find them as static resources.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppColors : ResourceDictionary
    {
        public AppColors()
        {
            InitializeComponent();
        }
    }
}
