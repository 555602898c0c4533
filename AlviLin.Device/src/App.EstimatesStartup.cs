/*
 * Sets up the application with Prism on the Unity container. Prism calls RegisterTypes first,
 * mapping each service interface to its implementation and each page to its view model.
 * OnInitializedAsync then navigates by page names, so every name in its URI must be registered
 * there.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.EntityFrameworkCore;
using AlviLin.DataDomain.DeviceDb;
using AlviLin.Device.Views;
using AlviLin.Device.ViewModels;
using Plugin.Iconize.Entypo;
using AlviLin.Device.Helpers;
using Prism.Ioc;
using Prism.Unity;
using Prism;
using AlviLin.Device.Views.Estimates;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Services;
using AlviLin.Device.Interfaces.MobileContracts;
using AlviLin.Device.ViewModels.Estimates;
using AlviLin.Device.Views.Inspections;
using AlviLin.Device.ViewModels.Inspections;
using SignaturePad.Forms;

namespace AlviLin.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        public App() : this(null) { }

        /// <summary>
        /// The platform project can pass an initializer here to add its own registrations alongside
        /// those in RegisterTypes; the parameterless constructor passes null, so none are added.
        /// </summary>
        public App(IPlatformInitializer initializer) : base(initializer) { }

        /// <summary>
        /// Register Navigation
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Each URI segment is resolved by its registered name and pushed as a nested stack, so
            // Landing becomes the root of the NavigationPage, which sits inside ContainerPage; an
            // unregistered segment makes navigation fail.
            await NavigationService.NavigateAsync("ContainerPage/NavigationPage/Landing");
        }

        /// <summary>
        /// Register the pages used for the application
        /// </summary>
        /// <param name="containerRegistry"></param>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Registered without a view model under its class name, which is the name the startup
            // URI uses.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<ContainerPage>();

            // Services
            containerRegistry.Register<IUpdateServices, UpdateServices>();
            // Register is transient in Prism, so each resolution, such as each view model
            // constructed, gets a new service instance rather than sharing state.
            containerRegistry.Register<IAPIServices, APIServices>();
            containerRegistry.Register<IDocumentServices, DocumentServices>();
            containerRegistry.Register<IDatabaseServices, DatabaseServices>();
            containerRegistry.Register<ISecurityService, SecurityService>();
            containerRegistry.Register<IPrintServices, PrintServices>();
            containerRegistry.Register<IFileService, FileService>();
            containerRegistry.Register<IPicture, PictureService>();
            containerRegistry.Register<ICalculationService, CalculationService>();
            containerRegistry.Register<IApproval, EstimateApprovalService>();
            containerRegistry.Register<ILoadEstimate, EstimateLoadService>();

            // Views
            containerRegistry.RegisterForNavigation<Landing, LandingViewModel>();
            containerRegistry.RegisterForNavigation<ErrorHandlingView, ErrorHandlingViewModel>();

            // Manager of Backstops
            containerRegistry.RegisterForNavigation<ManagerView, ManagerViewModel>();
            containerRegistry.RegisterForNavigation<PhaseEstimateView, PhaseEstimateViewModel>();

            // Technician
            containerRegistry.RegisterForNavigation<TechnicianView, TechnicianViewModel>();

            // Inspection
            containerRegistry.RegisterForNavigation<InspectionSelectionView, InspectionSelectionViewModel>();
            containerRegistry.RegisterForNavigation<InspectionEstimateView, InspectionEstimateViewModel>();

            // Estimator
            containerRegistry.RegisterForNavigation<EstimatorView, EstimatorViewModel>();
            containerRegistry.RegisterForNavigation<EstimateView, EstimateViewModel>();
        }
    }
}
