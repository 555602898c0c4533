/*
 * Loads the image resources from XAML. The static field keeps the most recently constructed
 * instance for lookups from code.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device.Resources
{
    public partial class Images : ResourceDictionary
    {
        public static ResourceDictionary _resdict = null;
        public Images()
        {
            InitializeComponent();
            _resdict = this;
        }
    }
}
