using Prism;
using Prism.Ioc;
using Prism.Unity;
using Prism.Unity.Ioc;
using Xamarin.Forms;
using AlviLin.Device.Interface;
using AlviLin.Device.Services;
using Plugin.Iconize;
using Plugin.Iconize.EntypoPlus;
using Xamarin.Forms.Xaml;
using System.Runtime.InteropServices.WindowsRuntime;
using AlviLin.Device.Interfaces;
using AlviLin.Device.ViewModels;
using Microsoft.AspNetCore.Identity;
using Prism.Forms;
using AlviLin.DataDomain.Common.API;
using AlviLin.DataDomain.Common.APIStubs;

namespace AlviLin.Device
{
    public partial class App : PrismApplication
    {
    }
}
