using AlviLin.DataDomain.DeviceDb;
using AlviLin.Device.Foundation;
using AlviLin.Device.Views;
using Microsoft.EntityFrameworkCore;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace AlviLin.Device
{
    public partial class App : PrismApplication
    {
#if LEFT_OUT // members of another app: their types exist nowhere in this tree
        protected override void OnInitialized()
        {
            InitializeComponent();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The app service gets the container itself so it can resolve the registrations below
            // later; it is registered as one shared instance.
            containerRegistry.RegisterInstance<IAppService>(new AppService(base.Container));
            // The database and its service are registered under names. Any code that resolves them
            // must use the same names exactly.
            containerRegistry.Register<DeviceDatabase>("DeviceDb");
            containerRegistry.Register<DeviceDatabaseService>("DeviceDatabaseService");
           
            

            containerRegistry.Register<SpFilesService>("SpFilesService");
            containerRegistry.Register<FileCacheService>("FileCacheService");


            // Each entity gets its own generic data service, keyed by a name. Renaming a key
            // breaks any resolve call that uses the old string.
            containerRegistry.Register<DataService<WorkNotification>>("WorkNotificationService");
            containerRegistry.Register<DataService<WorkQueue>>("WorkQueueService");
            containerRegistry.Register<DataService<ChangeLog>>("ChangeLogService");
            containerRegistry.Register<DataService<NavAssetInspsData>>("NavAssetInspsDataService");
            containerRegistry.Register<DataService<NavControlInspsData>>("NavControlInspsDataService");
            containerRegistry.Register<DataService<NavWorkInstructionData>>("NavWorkInstructionDataService");
            containerRegistry.Register<DataService<NavWorkplaceData>>("NavWorkplaceDataService");
            containerRegistry.Register<DataService<NavAssetWorkData>>("NavAssetWorkDataService");
            containerRegistry.Register<DataService<NavAssetPhotoData>>("NavAssetPhotoDataService");
            containerRegistry.Register<DataService<NavWorkplacePhotoData>>("NavWorkplacePhotoDataService");
            containerRegistry.Register<DataService<NavControlPhotoData>>("NavControlPhotoDataService");
            containerRegistry.Register<DataService<VehicleVisitPhotoData>>("VehicleVisitPhotoDataService");
            containerRegistry.Register<DataService<WorkOrderPhotoData>>("WorkOrderPhotoDataService");

            containerRegistry.Register<DataService<NavInspsFormData>>("NavInspsFormDataService");
            containerRegistry.Register<DataService<NavWorkTypeData>>("NavWorkTypeDataService");
          
            containerRegistry.Register<DataService<SpWorkOrder>>("SpWorkOrderService");
            containerRegistry.Register<DataService<SpWorkOrderData>>("SpWorkOrderDataService");
            containerRegistry.Register<DataService<SpInspsData>>("SpInspsDataService");
            containerRegistry.Register<DataService<SpInspsFormData>>("SpInspsFormDataService");
            containerRegistry.Register<DataService<SpEmailData>>("SpEmailDataService");

            containerRegistry.Register<DataService<Project>>("ProjectService");
            containerRegistry.Register<DataService<Title>>("TitleService");
            containerRegistry.Register<DataService<Province>>("ProvinceService");
            containerRegistry.Register<DataService<PostalCode>>("PostalCodeService");
            containerRegistry.Register<DataService<RegexRule>>("RegexRuleService");
            containerRegistry.Register<DataService<UserOffice>>("UserOfficeService");
            containerRegistry.Register<DataService<UserPosition>>("PositionService");
            containerRegistry.Register<DataService<Workplace>>("WorkplaceService");
            containerRegistry.Register<DataService<ActiveDirectoryUser>>("ActiveDirectoryUserService");
            containerRegistry.Register<DataService<DialogVersion>>("DialogVersionService");
            containerRegistry.Register<DataService<DynamicFormData>>("DynamicFormDataService");
            containerRegistry.Register<DataService<AttachmentData>>("AttachmentDataService");

            // These are registered by interface only, without a concrete type, so the container
            // must be able to construct the interface type for the resolve to succeed.
            containerRegistry.Register<IOfficeService>("OfficeService");

            containerRegistry.Register<DataService<VideoMetadata>>("VideoMetadataService");
            containerRegistry.Register<DataService<TestRunVideo>>("TestRunVideoService");
            containerRegistry.Register<DataService<Lastrun>>("LastrunService");

            containerRegistry.Register<DataService<Menu>>("MenuService");
            containerRegistry.Register<IRegionalSettingService>("RegionalSettingService");
            containerRegistry.Register<SettingService>("SettingService");

            containerRegistry.Register<DataService<AreaList>>("AreaListService");
            containerRegistry.Register<DataService<MaterialList>>("MaterialListService");

            // Pages must be registered for navigation before Prism can navigate to them by name.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<MainMenu>();
            containerRegistry.RegisterForNavigation<AppSetting>();
            containerRegistry.RegisterForNavigation<ConfirmAsyncPage>();

            containerRegistry.RegisterForNavigation<RegionalSettingPage>();
            containerRegistry.RegisterForNavigation<AboutPage>();
            containerRegistry.RegisterForNavigation<UpdateApp>();

            containerRegistry.RegisterForNavigation<SyncData>();
            containerRegistry.RegisterForNavigation<SyncDataV2>();

            //Foundation 
            containerRegistry.RegisterForNavigation<FoundationDataListPage>();


            //Settings
            containerRegistry.RegisterForNavigation<NavConfigPage>();
            containerRegistry.RegisterForNavigation<GridConfigPage>();

            //Video 
            containerRegistry.RegisterForNavigation<ViewVideo,ViewVideoViewModel>();
            containerRegistry.RegisterForNavigation<ListVideo, ListVideoViewModel>();
            containerRegistry.RegisterForNavigation<ListVideoTestRun,ListVideoTestRunViewModel>();

            containerRegistry.RegisterForNavigation<CameraVideo, CameraVideoViewModel>();

           

        }

#endif
        /// <summary>
        /// Builds one list row: a caption, an editable text value and an optional unit suffix. Each
        /// row view is created per item, so the handlers and trigger below are attached once per
        /// cell.
        /// </summary>
        private DataTemplate CreateTextItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var captionLabel = new Label
                {
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                captionLabel.SetBinding(Label.TextProperty, "Label", BindingMode.OneTime);

                // MaxLength caps typed input at 256 characters. Text set through the binding is
                // not cut by this limit.
                var valueEntry = new Entry
                {
                    Keyboard = Keyboard.Plain,
                    TextColor = (Color)Resources["Accent"],
                    MaxLength = 256,
                    BackgroundColor = (Color)Resources["LightBackgroundColor"],
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Entry))
                };
                // Binds through the nested path ItemValue.Value using the default mode for
                // Entry.Text, which is two-way, so typed text is written back to the item's value
                // object.
                valueEntry.SetBinding(Entry.TextProperty, "ItemValue.Value");
                // Focus and unfocus are routed to the app's handlers so the page can react while a
                // value is being edited.
                valueEntry.Focused += ItemFocused;
                valueEntry.Unfocused += ItemUnfocused;

                var suffixLabel = new Label
                {
                    FontAttributes = FontAttributes.Italic,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                // Suffix, like the caption, is bound one time, so later changes to it on the item
                // are not shown in a row that already exists.
                suffixLabel.SetBinding(Label.TextProperty, "Suffix", BindingMode.OneTime);

                // Hides the suffix only when its bound text is exactly the empty string. A null
                // Suffix does not match this trigger, so the label stays visible, but with no
                // text.
                var emptySuffixTrigger = new Trigger(typeof(Label))
                {
                    Property = Label.TextProperty,
                    Value = ""
                };
                emptySuffixTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.IsVisibleProperty,
                    Value = false
                });
                suffixLabel.Triggers.Add(emptySuffixTrigger);

                var itemLayout = new StackLayout
                {
                    Style = (Style)Resources["ItemRenderer"]
                };
                // Row visibility follows the item's IsVisible, so rows can be hidden without being
                // removed from the list.
                itemLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
                itemLayout.Children.Add(captionLabel);
                itemLayout.Children.Add(valueEntry);
                itemLayout.Children.Add(suffixLabel);

                var itemGrid = new Grid
                {
                    Style = (Style)Resources["GridItemRenderer"]
                };
                itemGrid.Children.Add(itemLayout);

                // The layout is wrapped in a Grid so the GridItemRenderer style can frame the row
                // separately from the ItemRenderer style on the stack.
                return new ViewCell { View = itemGrid };
            });
        }



    }
}
