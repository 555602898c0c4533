using Prism.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AlviLin.DataDomain.Common;
using AlviLin.DataDomain.DeviceDb;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using System.Net.Http;
using AlviLin.Device.Resources;
using AlviLin.Device.Views;
using Unity;
using Microsoft.EntityFrameworkCore;
using Unity.Lifetime;
using AlviLin.Device.ViewModels;
using Plugin.Iconize;

namespace AlviLin.Device
{
    public partial class App : Prism.Unity.PrismApplication
    {
#if LEFT_OUT // members of another app: their types exist nowhere in this tree
        #region Properties

        public static ISettings SettingsHelper
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        private static ConfigDataService configDataService;
        public static ConfigDataService ConfigDataService
        {
            get
            {
                if (configDataService == null)
                {
                    //Mock
                    configDataService = new ConfigDataService(new ConfigApiMockService(), new ConfigDbMockService());
                }
                return configDataService;
            }
        }

        private static MasterDataService masterDataService;
        public static MasterDataService MasterDataService
        {
            get
            {
                if (masterDataService == null)
                {
                    masterDataService = new MasterDataService(new MasterDataApiService(), new MasterDataDbService());
                }
                return masterDataService;
            }
        }

        private static UserDataService userDataService;
        public static UserDataService UserDataService
        {
            get
            {
                if (userDataService == null)
                {
                    //Mock
                    userDataService = new UserDataService(new UserAuthenticationApiMockService(), new UserAuthenticationDbService(), new MembershipApiService(), new MembershipDbService());
                }
                return userDataService;
            }
        }

        private static SerialNumberService serialNumberService;
        public static SerialNumberService SerialNumberService
        {
            get
            {
                if (serialNumberService == null)
                {
                    serialNumberService = new SerialNumberService(new SerialNumberApiService(), new SerialNumberDbService());
                }
                return serialNumberService;
            }
        }

        public const string AuthId = "app.xamarin.device";
        public static User User;

        #endregion

        public App()
        {
            InitializeComponent();
        }

        protected override void OnInitialized()
        {
            IDependencyService dependencyService = Container.Resolve<IDependencyService>();

            Telerik.XamarinForms.Input.Initializer.Init();

            Telerik.XamarinForms.ComboBox.Initializer.Init();
            try
            {
                Telerik.XamarinForms.DataGrid.Initializer.Init();
            }
            catch
            {

            }

            Xamarin.Essentials.VersionTracking.Track();

            NavigationService.NavigateAsync("/NavigationPage/MainPage");
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<IDependencyService, DependencyService>();

            // register db context

#if DEBUG
            containerRegistry.Register<DbContextOptionsBuilder>(c =>
            {
                DbContextOptionsBuilder builder = new DbContextOptionsBuilder();
                builder.UseSqlite(Constants.DatabaseLocation).EnableSensitiveDataLogging();
                return builder;
            });
#else
            DbContextOptionsBuilder builder = new DbContextOptionsBuilder();
            builder.UseSqlite(Constants.DatabaseLocation);
            UnityContainer.RegisterInstance<DbContextOptionsBuilder>(builder);
#endif
            containerRegistry.RegisterManySingleton<DeviceDbContext>();


            // register repository 
            containerRegistry.Register(typeof(IRepository<,,>), typeof(Repository<,,>));

            // reject services
            containerRegistry.Register<IAddressApi, AddressCachedApiService>();
            containerRegistry.Register<ICorrectiveActionApi, CorrectiveActionCachedApiService>();
            containerRegistry.Register<ICrewApi, CrewCachedApiService>();
            containerRegistry.Register<IDeliveryApi, DeliveryCachedApiService>();
            containerRegistry.Register<IDeviceApi, DeviceCachedApiService>();
            containerRegistry.Register<IItemApi, ItemCachedApiService>();
            containerRegistry.Register<ILocationApi, LocationCachedApiService>();
            containerRegistry.Register<IMasterApi, MasterCachedApiService>();
            containerRegistry.Register<IRejectTypeApi, RejectTypeCachedApiService>();
            containerRegistry.Register<ISignatureApi, SignatureCachedApiService>();
            containerRegistry.Register<IUserApi, UserCachedApiService>();
            containerRegistry.Register<ISyncApi, SyncApiService>();

            containerRegistry.Register<IAddressRepository, AddressDeviceRepository>();
            containerRegistry.Register<ICorrectiveActionRepository, CorrectiveActionDeviceRepository>();
            containerRegistry.Register<ICrewRepository, CrewDeviceRepository>();
            containerRegistry.Register<IDeliveryRepository, DeliveryDeviceRepository>();
            containerRegistry.Register<IItemRepository, ItemDeviceRepository>();
            containerRegistry.Register<IDeviceRepository, DeviceDeviceRepository>();
            containerRegistry.Register<ILocationRepository, LocationDeviceRepository>();
            containerRegistry.Register<IMasterRepository, MasterDataDeviceRepository>();
            containerRegistry.Register<IRejectTypeRepository, RejectTypeDeviceRepository>();
            containerRegistry.Register<ISignatureRepository, SignatureDeviceRepository>();
            containerRegistry.Register<IUserRepository, UserDeviceRepository>();

            containerRegistry.Register<ICrewService, CrewService>();
            containerRegistry.Register<IDeliveryService, DeliveryService>();
            containerRegistry.Register<ILocationService, LocationService>();
            containerRegistry.Register<ISignatureService, SignatureService>();
            containerRegistry.Register<IUserService, UserService>();

            // register for navigation
            containerRegistry.RegisterForNavigation<MembershipUserView, MembershipUserViewModel>();
            containerRegistry.RegisterForNavigation<SettingsView, SettingsViewModel>();
            containerRegistry.RegisterForNavigation<UserLoginView, UserLoginViewModel>();

            containerRegistry.RegisterForNavigation<DeliveriesView, DeliveriesViewModel>();
            containerRegistry.RegisterForNavigation<GeofencedDeliveriesView, GeofencedDeliveriesViewModel>();

            containerRegistry.RegisterForNavigation<DeliveryConfirmationView, DeliveryConfirmationViewModel>();
            containerRegistry.RegisterForNavigation<DeliveryView, DeliveryViewModel>();
            containerRegistry.RegisterForNavigation<DeliverySignatureView, DeliverySignatureViewModel>();
            containerRegistry.RegisterForNavigation<SignaturePadView, SignaturePadViewModel>();

            containerRegistry.RegisterForNavigation<DevicesView, DevicesViewModel>();
            containerRegistry.RegisterForNavigation<DeviceView, DeviceViewModel>();

            containerRegistry.RegisterForNavigation<CorrectiveActionsView, CorrectiveActionsViewModel>();
            containerRegistry.RegisterForNavigation<LocationsView, LocationsViewModel>();

            containerRegistry.RegisterForNavigation<AddressDataEntryView, AddressDataEntryViewModel>();
            containerRegistry.RegisterForNavigation<DelayDataEntryView, DelayDataEntryViewModel>();
        }

        #region Resources

        private App BuildResources()
        {
            this.Resources = new ResourceDictionary
            {
                new AlviLin.Device.Resources.Main(),
                new AlviLin.Device.Resources.Styles(),
                new AlviLin.Device.Resources.Colors(),
                new AlviLin.Device.Resources.Templates(),
            };
            return this;
        }

        #endregion
#endif

        #region Templates

        private DataTemplate CreateSignatureItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemGrid = new Grid
                {
                    Style = (Style)Resources["GridItemRenderer"]
                };

                var itemLayout = new StackLayout
                {
                    Style = (Style)Resources["ItemRenderer"]
                };
                itemLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");

                var captionLabel = new Label
                {
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                captionLabel.SetBinding(Label.TextProperty, "Label", BindingMode.OneTime);
                itemLayout.Children.Add(captionLabel);

                var signatureGrid = new Grid
                {
                    HeightRequest = 200d,
                    BackgroundColor = (Color)Resources["LightBackgroundColor"]
                };

                var signatureTap = new TapGestureRecognizer();
                signatureTap.Tapped += OnGetSignature;
                signatureGrid.GestureRecognizers.Add(signatureTap);

                var signatureClick = new ClickGestureRecognizer();
                signatureClick.Clicked += OnGetSignature;
                signatureGrid.GestureRecognizers.Add(signatureClick);

                signatureGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                signatureGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var photoImage = new Image
                {
                    MinimumWidthRequest = 100d,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Aspect = Aspect.AspectFit
                };
                Grid.SetColumn(photoImage, 0);
                photoImage.SetBinding(Image.SourceProperty, "Photo");
                photoImage.Focused += ItemFocused;
                photoImage.Unfocused += ItemUnfocused;

                var placeholderTrigger = new DataTrigger(typeof(Image))
                {
                    Binding = new Binding("Photo"),
                    Value = "ic_stat_ic_notification.png"
                };
                placeholderTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                photoImage.Triggers.Add(placeholderTrigger);
                signatureGrid.Children.Add(photoImage);

                var photoEntry = new Entry
                {
                    IsVisible = false
                };
                photoEntry.SetBinding(Entry.TextProperty, "Photo");
                photoEntry.TextChanged += OnValueChanged;
                Grid.SetColumn(photoEntry, 0);
                signatureGrid.Children.Add(photoEntry);

                var buttonGrid = new Grid
                {
                    MinimumWidthRequest = 50d
                };
                Grid.SetColumn(buttonGrid, 1);

                var clearButton = new IconButton
                {
                    Style = (Style)Resources["IconizeButtonStyle"],
                    TextColor = Color.Red,
                    Text = "ep-cross",
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                clearButton.Clicked += OnClearImage;
                buttonGrid.Children.Add(clearButton);

                var pickPhotoButton = new IconButton
                {
                    Style = (Style)Resources["IconizeButtonStyle"],
                    Text = "ep-folder-images",
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand
                };
                pickPhotoButton.Clicked += OnPickPhoto;
                buttonGrid.Children.Add(pickPhotoButton);

                signatureGrid.Children.Add(buttonGrid);

                var signButton = new IconButton
                {
                    Style = (Style)Resources["IconizeButtonStyle"],
                    Text = "ep-pencil",
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End
                };
                signButton.Clicked += OnGetSignature;
                Grid.SetColumn(signButton, 0);
                signatureGrid.Children.Add(signButton);

                itemLayout.Children.Add(signatureGrid);

                var suffixLabel = new Label
                {
                    FontAttributes = FontAttributes.Italic,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                suffixLabel.SetBinding(Label.TextProperty, "Suffix", BindingMode.OneTime);

                var emptySuffixTrigger = new Trigger(typeof(Label))
                {
                    Property = Label.TextProperty,
                    Value = ""
                };
                emptySuffixTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                suffixLabel.Triggers.Add(emptySuffixTrigger);
                itemLayout.Children.Add(suffixLabel);

                itemGrid.Children.Add(itemLayout);

                return new ViewCell
                {
                    View = itemGrid
                };
            });
        }

        #endregion
    }
}
