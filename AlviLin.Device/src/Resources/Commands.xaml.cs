/*
 * Loads the compiled command resources from XAML. The static field keeps the most recently
 * constructed instance, so code can reach it outside the visual tree.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Commands : ResourceDictionary
    {
        public static ResourceDictionary _resdict = null;
        public Commands()
        {
            InitializeComponent();
            _resdict = this;
        }
    }
}
