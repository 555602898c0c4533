using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Prism.Unity;

namespace AlviLin.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
    } // end class
}
