using AlviLin.Device.ViewModels;
using AlviLin.Device.Views;
using AlviLin.Services;
using AlviLin.Services.Device;
using DeviceShared;
using Prism;
using Prism.Common;
using Prism.Ioc;
using Prism.Unity;
using System.Net.Http;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
    }
}
