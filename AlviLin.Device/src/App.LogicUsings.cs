using Prism;
using Prism.Ioc;
using Prism.Unity;
using AlviLin.Device.ViewModels;
using AlviLin.Device.Views;
using AlviLin.DataDomain.Common;
using Telerik.XamarinForms.Common;
using AlviLin.DataDomain.DeviceDb;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Net.Http;
using Prism.Commands;

using Xamarin.Forms.Xaml;

using AlviLin.Device.Logic;
using AlviLin.Device.Extensions;
using AlviLin.Device.Views.Dialogs;
using AlviLin.DataDomain.Views;
using AlviLin.Device.Commands;
using Xamarin.Essentials;
using AlviLin.DataDomain.ViewModels;

namespace AlviLin.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {

    }
}
