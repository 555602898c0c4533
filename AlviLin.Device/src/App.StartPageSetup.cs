/*
 * Configures the Prism application at startup by registering services, tasks and navigable pages
 * in the container, then setting global formats, the culture and the device home folder. Prism
 * runs RegisterTypes first and OnInitialized afterwards, so the resolves and the navigation in
 * OnInitialized depend on the registrations made here. OnInitialized copies the stored device
 * settings into the static ServiceGateway and Configuration, then navigates to the start page and
 * makes it MainPage. Those static fields, together with FormItemSettings and the process-wide
 * culture, are shared state that later code reads without going through the container.
 */
using System;
using System.Globalization;
using System.IO;
using AlviLin.Device.Foundation.Resx;
using AlviLin.Device.Resources;
using AlviLin.Device.Services.Interfaces;
using Prism;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AlviLin.Device.ViewModels;
using AlviLin.Device.Services;
using AlviLin.Device.Dispatchers;
using AlviLin.Device.Foundation.DependencyInjection;
using AlviLin.Device.Views;
using AlviLin.Device.Views.FormItems;
using AlviLin.Device.Services.Implementations;
using AlviLin.Device.Views.Templates;
using AlviLin.Device.Views.Popups;
using Plugin.Settings.Abstractions;
using AlviLin.Device.Data;
using GoogleApi;
using AlviLin.Device.Messages;
using Plugin.Settings;
using AlviLin.Device.Dbos;
using AlviLin.Devices;
using AlviLin.Devices.DeviceActivities;

using Configuration = AlviLin.Device.Data.Configuration;
using Unity.Lifetime;
using AlviLin.Device.Foundation.Converters;
using Unity;
using Prism.Unity;


namespace AlviLin.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        /* 
         * The Xamarin Forms XAML Previewer in Visual Studio uses System.Activator.CreateInstance.
         * This imposes a limitation in which the App class must have a default constructor. 
         * App(IPlatformInitializer initializer = null) cannot be handled by the Activator.
         */
        #region Public Constructors

        public App() : this(null) { }

        /// <summary>
        /// The platform initializer goes to PrismApplication, which gives each platform a chance to
        /// add its own registrations; the parameterless constructor passes null, so no platform
        /// types are added.
        /// </summary>
        public App(IPlatformInitializer initializer) : base(initializer) { }
        #endregion Public Constructors
        #region Private Methods

        protected override async void OnInitialized()
        {
            // Loads the XAML part of the App first, so its resources exist before any page is
            // created by the navigation below.
            InitializeComponent();
            // Any exception from the resolves, the gateway setup or the navigation is caught by
            // the handler below, and the method still returns normally.
            try
            {
                // IDeviceSettings is registered with Register rather than RegisterSingleton, so
                // this resolve yields a fresh DeviceSettings instance; its values are copied into
                // the static gateway fields right away.
                var deviceSettings = Container.Resolve<IDeviceSettings>();

                // set service endpoint
                ServiceGateway.ServiceEndpoint = deviceSettings.ServiceAddress;
                // set account info
                ServiceGateway.AccountKey = deviceSettings.AccountKey;
                // set user info
                ServiceGateway.UserName = deviceSettings.UserName;
                // set password info
                ServiceGateway.Password = deviceSettings.Password;
                // set web service
                Configuration.WebService = new WebServices($"{deviceSettings.ServiceAddress}");
                // create form settings
                DependencyResolver.Instance.Create<FormItemSettings>();
                // set global navigation bar color
                ((Prism.Navigation.INavigationService) Container.Resolve<INavigationService>())
                    .NavigationBarColor(ProjectColors.ACCENT);


                // The leading slash makes this an absolute navigation that replaces the whole
                // stack with the navigation page and StartPage inside it; the navigation result is
                // turned into a page that becomes MainPage.
                MainPage = await (await NavigationService.NavigateAsync("/MaterialNavigationPage/StartPage")).ToPageAsync();

            }
            catch (Exception ex)
            {
                // Only the exception message is written to the console, and MainPage is left
                // unassigned on this path.
                Console.WriteLine($"THe error: {ex.Message}");
            }
        }

        /// <summary>
        /// Registers the types.
        /// </summary>
        /// <param name="containerRegistry">The container registry.</param>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {

            // dialog service
            containerRegistry.Register<IDialogService, DialogService>();
            // jobs repo
            containerRegistry.Register<IJobRepository, JobRepository>();
            // messages repo
            containerRegistry.Register<IMessageRepository, MessageRepository>();
            // job summary repo
            containerRegistry.Register<IJobSummaryRepository, JobSummaryRepository>();
            // allocation repo
            containerRegistry.Register<IAllocationRepository, AllocationRepository>();
            // checklist repo
            containerRegistry.Register<ICollationRepository, CollationRepository>();
            // provider repo
            containerRegistry.Register<IProviderRepository, ProviderRepository>();
            // table repo
            containerRegistry.Register<ITableRepository, TablesRepository>();
            // companies repo
            containerRegistry.Register<CompaniesRepository>();
            // unit page repo
            containerRegistry.Register<UnitRepository>();
            // auth repo
            containerRegistry.Register<AuthRepository>();
            // device settings
            containerRegistry.Register<IDeviceSettings, Data.DeviceSettings>();
            // Job service is transient like the repositories above, so each resolve gets its own
            // instance, while the dispatcher and the tasks below are singletons shared by every
            // consumer.
            containerRegistry.Register<IJobService, JobService>();

            // device info service
            containerRegistry.Register<IDeviceInfoService>(c =>
                new DispatchingDeviceInfoService(DependencyService.Get<IDeviceInfoService>()));

            // device management dispatcher
            containerRegistry.RegisterSingleton<IDeviceSettingsManagementDispatcher, DeviceSettingsManagementDispatcher>();
            // config task.
            containerRegistry.RegisterSingleton<IConfigurationTask, ConfigurationTask>();
            // sync settings service
            containerRegistry.RegisterSingleton<ISyncService, SyncService>();
            // signout task.
            containerRegistry.RegisterSingleton<ISignOutTask, SignOutTask>();
            // sync old objects task
            containerRegistry.RegisterSingleton<ISyncOldObjectsTask, SyncOldObjectsTask>();
            // cleanup task
            containerRegistry.RegisterSingleton<ICleanupTask, CleanupTask>();

            // toast service
            containerRegistry.Register(typeof(IToastDispatcher), () => DependencyService.Get<IToastDispatcher>());


            // Maps
            var constructor = new Xamarin.FormsGoogleMapsHelper.Constructor();
            // Sets up the maps helper once, during registration, before any page that shows a map
            // can be navigated to.
            constructor.initMapService("YOUR_GOOGLE_MAPS_API_KEY");

            // Format Datetime, NumberInput formats
            FormItemSettings.DateTimeFormat = "{0:d MMM yyyy h:mm tt}";
            // Day without padding, abbreviated month and four-digit year, matching the date part
            // of DateTimeFormat.
            FormItemSettings.DateFormat = "{0:d MMM yyyy}";
            // The h gives a 12-hour hour without padding and tt adds the AM or PM designator.
            FormItemSettings.TimeFormat = "{0:h:mm tt}";
            // N3 always shows three decimals with group separators; under the en-US culture set
            // below, 1234.5 formats as "1,234.500".
            FormItemSettings.NumberFormat = "{0:N3}";
            // The escaped colon is needed because TimeSpan custom formats treat an unescaped colon
            // as an error; one hour and five minutes formats as "01:05".
            FormItemSettings.TimespanFormat = "{0:hh\\:mm}";
            // The hh gives a zero-padded 12-hour hour, and tt adds the AM or PM designator.
            FormItemSettings.TimeOnlyFormat = "{0:hh\\:mm tt}";



            // A fresh en-US culture is used so that its DateTimeFormat can be changed; the culture
            // returned by CultureInfo.GetCultureInfo is read-only and could not be edited this
            // way.
            CultureInfo cultureInfo = new CultureInfo("en-US");
            // Sets Monday as the first day of the week for calendars and week calculations that
            // use the current culture, in place of the en-US default of Sunday.
            cultureInfo.DateTimeFormat.FirstDayOfWeek = DayOfWeek.Monday;
            // The chained assignment runs right to left and puts the same instance on the current
            // thread and on threads created later, so month names and separators in the formats
            // above come out as English.
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;

            // set home path
            Configuration.DeviceHomeFolder =
                Xamarin.Forms.Device.RuntimePlatform != null ?
                $"{System.Environment.GetFolderPath(Environment.SpecialFolder.Personal)}" :
                $"{System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), DateTime.Now.ToString("yyyyMMdd_HHmmssfff"))}";

            // Page registrations are made last, in the same registry pass, so they exist before
            // OnInitialized navigates.
            RegisterTypeForNavigation(containerRegistry);
        }

        /// <summary>
        /// Registers the type for navigation.
        /// </summary>
        /// <param name="containerRegistry">The container registry.</param>
        private void RegisterTypeForNavigation(IContainerRegistry containerRegistry)
        {
            // The name StartPage registered here is the segment that OnInitialized uses in its
            // start URI.
            containerRegistry.RegisterForNavigation<StartPage, StartPageViewModel>();
            containerRegistry.RegisterForNavigation<MainPage, MainPageViewModel>();
            containerRegistry.RegisterForNavigation<JobsPage, JobsPageViewModel>();
            containerRegistry.RegisterForNavigation<AllocationsPage, AllocationsPageViewModel>();
            containerRegistry.RegisterForNavigation<DeviceSettingsPage, DeviceSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<ResetSettingsPage, ResetSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<TablesPage, TablesPageViewModel>();
            containerRegistry.RegisterForNavigation<JobSummaryPage, JobSummaryPageViewModel>();
            containerRegistry.RegisterForNavigation<ConfigurationPage, ConfigurationPageViewModel>();
            containerRegistry.RegisterForNavigation<WelcomePage, WelcomePageViewModel>();
            // This page shares ConfigurationPageViewModel with ConfigurationPage, so the same
            // view-model logic backs both screens.
            containerRegistry.RegisterForNavigation<ConfigurationServerPage, ConfigurationPageViewModel>();
            // This page also uses ConfigurationPageViewModel, which makes three pages bound to
            // that one view-model type.
            containerRegistry.RegisterForNavigation<SlimConfigurationServerPage, ConfigurationPageViewModel>();
            containerRegistry.RegisterForNavigation<LoadingModalPage, LoadingModalPageViewModel>();
            containerRegistry.RegisterForNavigation<UnitsPage, UnitsPageViewModel>();
            containerRegistry.RegisterForNavigation<LatestMessagesPage, LatestMessagesPageViewModel>();
            containerRegistry.RegisterForNavigation<AddMessagePage, AddMessagePageViewModel>();
            containerRegistry.RegisterForNavigation<DownloadFilePage, DownloadFilePageViewModel>();
            containerRegistry.RegisterForNavigation<FormSettingsPage, FormSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<SignOutPage, SignOutPageViewModel>();
        }
        #endregion Private Methods
    }
}
