/*
 * Sets up the app at startup with Prism and Xamarin.Forms. RegisterTypes runs first: it builds the
 * device database context from a platform connection, creates the offline-request and API-response
 * tables, and registers services and navigable pages. OnInitialized then starts the image and font
 * libraries and checks for a stored access token. If there is no token, it clears the local
 * tables, and in either case it moves to the home flyout.
 */
using System;
using System.Threading.Tasks;
using AlviLin.Device.Helpers;
using AlviLin.Device.Infrastucture;
using AlviLin.Device.Services.Data;
using AlviLin.Device.Services.Identity;
using AlviLin.Device.Services.Interface;
using AlviLin.Device.Services.Query;
using AlviLin.Device.ViewModels;
using Prism.Unity;
using Xamarin.Forms;
using AlviLin.Device.Services.Response;
using AlviLin.Device.Services.Auth;
using Prism.Ioc;
using AlviLin.Device.Views;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using AlviLin.DataDomain.DeviceDb.Context;
using AlviLin.DataDomain.DeviceDb.Service;
using AlviLin.DataDomain.DeviceDb.Model;

namespace AlviLin.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Prism calls this after RegisterTypes, so every service and page resolved or navigated to
        /// here is already registered.
        /// </summary>
        protected override async void OnInitialized()
        {
            InitializeComponent();

            // The cached image renderer and fonts are set up before any page is shown, so the
            // first page can use them.
            _ = FFImageLoading.Forms.Platform.CachedImageRenderer.Init();

            Fonts.RegisterFonts();

            // This is awaited before navigation, so when no token is stored the tables are cleared
            // before Home appears.
            var authResult = await ValidateAuthenticationAsync();

            // The leading slash makes this an absolute navigation that replaces the main page,
            // with HomeFlyout as the root and Home inside it. The segment names must match the
            // keys registered in RegisterTypes.
            await NavigationService.NavigateAsync($"/{nameof(HomeFlyout)}/{nameof(Home)}");
        }

        private async Task<AuthenticationResult> ValidateAuthenticationAsync()
        {
            var token = await SecureStorage.GetAsync(Common.ACCESS_TOKEN);
            // Only a missing token counts as failure. Any stored value is reported as ValidData
            // without further checks.
            if(token is null)
            {
                // The database service is resolved from the container when this runs.
                await Container.Resolve<IDbService>().ClearAllTablesAsync();
                return AuthenticationResult.Failed;

            }

            return AuthenticationResult.ValidData;

        }

        /// <summary>
        /// The database context is created eagerly here, so the platform connection exists before
        /// any service that depends on it is resolved.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var databaseContext = new DeviceDatabaseContext(
                    DependencyService.Get<IDBInterface>().CreateConnection(Common.DB_NAME));

            // Registered as one instance, so every resolution shares the same context and
            // connection.
            containerRegistry.RegisterInstance(databaseContext);
            // The tables are created during registration, before OnInitialized can query or clear
            // them.
            DbInitialize(databaseContext);

            containerRegistry.Register<IDbService, DbService>();
            containerRegistry.Register<IAuthenticationProvider, AuthenticationProvider>();
            containerRegistry.Register<IQueryProvider, QueryProvider>();

            containerRegistry.RegisterSingleton<IDbService, DbService>();


            containerRegistry.RegisterSingleton<IActApiService, ActApiService>();
            containerRegistry.RegisterSingleton<IAppApiService, AppApiService>();
            containerRegistry.RegisterSingleton<IContainerRegistry>(() => Container);

            // Views
            containerRegistry.RegisterForNavigation<MyNavigationPage>(nameof(MyNavigationPage));
            containerRegistry.RegisterForNavigation<NavigationPage>();
            // RegisterForNavigation without a name uses the view type's name as its navigation
            // key, which matches the nameof segments used at startup.
            containerRegistry.RegisterForNavigation<HomeFlyout, HomeFlyoutViewModel>();
            containerRegistry.RegisterForNavigation<Home, HomeViewModel>();

            containerRegistry.RegisterForNavigation<MasterSearchList, MasterSearchListViewModel>();


            containerRegistry.RegisterForNavigation<Accounts, AccountViewModel>();
            containerRegistry.RegisterForNavigation<Settings, SettingsViewModel>();
            containerRegistry.RegisterForNavigation<Login, LoginViewModel>();

            containerRegistry.RegisterForNavigation<SearchAccount, SearchAccountViewModel>();
            containerRegistry.RegisterForNavigation<Map, SearchAccountViewModel>();
            containerRegistry.RegisterForNavigation<MasterSearchListItemDetails, MasterSearchListItemDetailsViewModel>();
            containerRegistry.RegisterForNavigation<AccountActivityAssociation, AccountActivityAssociationViewModel>();

            containerRegistry.RegisterForNavigation<Activity, ActivityViewModel>();
            containerRegistry.RegisterForNavigation<ChecklistDetail, ChecklistDetailViewModel>();
            containerRegistry.RegisterForNavigation<Photo, PhotoViewModel>();
            containerRegistry.RegisterForNavigation<PhotoDetails, PhotoDetailsViewModel>();
            containerRegistry.RegisterForNavigation<PhotoCapture, PhotoCaptureViewModel>();
            containerRegistry.RegisterForNavigation<PhotoBrowse, PhotoBrowseViewModel>();

            containerRegistry.RegisterForNavigation<Service, ServiceViewModel>();
            containerRegistry.RegisterForNavigation<ExpenseItem, ExpenseItemViewModel>();

            containerRegistry.RegisterForNavigation<ScanBarCode, ScanBarCodeViewModel>();
            containerRegistry.RegisterForNavigation<SetPhotoBarCode, SetPhotoBarCodeViewModel>();

            containerRegistry.RegisterForNavigation<Search, SearchViewModel>();
            containerRegistry.RegisterForNavigation<AdvSearch, AdvSearchViewModel>();
        }

        /// <summary>
        /// This uses its own connection from the platform ISQLiteDb service. In sqlite-net,
        /// CreateTable creates a missing table or adds missing columns, so it can run on every
        /// launch.
        /// </summary>
        private void DbInitialize(DeviceDatabaseContext context)
        {
            var dba = DependencyService.Get<ISQLiteDb>();
            var sqlConnection = dba.GetConnection();
            sqlConnection.CreateTable<OfflineRequest>();
            sqlConnection.CreateTable<ApiResponse>();
        }
    }
}
