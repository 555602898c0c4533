/*
 * Loads the XAML resource dictionary and keeps the most recently constructed instance in a static
 * field.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Primitives;

namespace AlviLin.Device.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppStyles : ResourceDictionary
    {
        public static ResourceDictionary _resdict;

        public AppStyles()
        {
            InitializeComponent();
            // Set after loading, so readers find the resources already filled in.
            _resdict = this;
        }
    }
}
