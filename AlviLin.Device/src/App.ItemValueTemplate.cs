using System;
using System.Reflection;
using System.Threading.Tasks;

using AlviLin.Device.Views;
using Prism.Unity;
using Xamarin.Forms;
using Unity;
using System.Resources;
using Xamarin.Essentials;
using AlviLin.Device.Foundation;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Primitives;

namespace AlviLin.Device
{
    public partial class App : PrismApplication
    {
#if LEFT_OUT // members of another app: their types exist nowhere in this tree
        private Page _page;

        string imo { get; set; }
        public static bool IsSspEnabled = false;

        /// <summary>
        /// Chains to the constructor taking an initializer with null, so the base setup runs first
        /// and this body runs after it.
        /// </summary>
        public App() : this(null)
        {
            InitializeComponent();
            new Logic();
            _page = new Page();
        }
        public App(IPlatformInitializer initializer) : base(initializer) { }
        public ResourceManager res_mgr = new ResourceManager("AlviLin.Device.Resources.AppResources", typeof(App).GetTypeInfo().Assembly);
        /// <summary>
        /// This is async void, so nothing can await it or catch what escapes it; the try below is
        /// the only place a start-up navigation failure is handled.
        /// </summary>
        protected async override void OnInitialized()
        {
            InitializeComponent();
            try
            {
                // The URI is relative, so navigation starts from the current navigation stack. Its
                // segment has to match a name registered in RegisterTypes.
                await NavigationService.NavigateAsync(await CheckStart(CoreDefinitions.LoginPageName));
            }
            catch (Exception ex)
            {
                // Shows the message of the first inner exception when there is one, otherwise the
                // exception's own message. Deeper inner exceptions are not shown.
                await App.Current.MainPage.DisplayAlert("Error1: ", (ex.InnerException ?? ex).Message, "OK");
            }
        }

        public async Task<Uri> CheckStart(string pageName)
        {
            // Task.Run moves the URI construction onto a thread-pool thread; the result is the
            // same relative URI for every pageName.
            return await Task.Run(() => new Uri("MainPageR", UriKind.Relative));

        }
        
        protected override void RegisterTypes()
        {
            // These keys are the page names used in navigation URIs. A page that is not registered
            // here cannot be navigated to by name.
            Container.RegisterTypeForNavigation<NavigationPage>(CoreDefinitions.NavigationPageName);
            Container.RegisterTypeForNavigation<LoginR>(CoreDefinitions.LoginPageName);
            Container.RegisterTypeForNavigation<MainPageR>(CoreDefinitions.MainPageName);
            
            // Singletons give every resolve the same factory instance. The RegisterType calls
            // below give a new instance on each resolve.
            Container.RegisterSingleton<IViewFactory, ViewFactory>();
            Container.RegisterSingleton<IPresenterFactory, PresenterFactory>();


            Container.RegisterType<IMessageListener, MessageListener>();

            App.IsSspEnabled = false;

            Container.RegisterType<IAlvilin, Alvilin>();
            Container.RegisterType<IDatabase, Database>();

            // An exception here shows an alert and skips every registration after the one that
            // failed, so later resolves of those types fail.
            try
            {
                Container.RegisterType<IDb_TBL_OW_DATA_TEST, Db_TBL_OW_DATA_TEST>();
                Container.RegisterType<IDbGr, DbGr>();
                Container.RegisterType<IDbH, DbH>();
                Container.RegisterType<IDbH_2, DbH_2>();
                Container.RegisterType<IDbH1, DbH1>();
                Container.RegisterType<IDbHA, DbHA>();
                Container.RegisterType<IDbHA1, DbHA1>();
                Container.RegisterType<IDbHM, DbHM>();
                Container.RegisterType<IDbHQ, DbHQ>();
                Container.RegisterType<IDbHL, DbHL>();
                Container.RegisterType<IDbLpsWb, DbLpsWb>();
                Container.RegisterType<IDbLpsWc, DbLpsWc>();
                Container.RegisterType<IDbLpsWd, DbLpsWd>();
                Container.RegisterType<IDbLpsWeW, DbLpsWeW>();
                Container.RegisterType<IDbLpsWf, DbLpsWf>();
                Container.RegisterType<IDbLpsWg, DbLpsWg>();
                Container.RegisterType<IDbLpsWh, DbLpsWh>();
                Container.RegisterType<IDbLpsWi, DbLpsWi>();
                Container.RegisterType<IDbLpsWj, DbLpsWj>();
                Container.RegisterType<IDbLpsWk, DbLpsWk>();
                Container.RegisterType<IDbLpsWl, DbLpsWl>();
                Container.RegisterType<IDbLpsWm, DbLpsWm>();
                Container.RegisterType<IDbLpsWn, DbLpsWn>();
                Container.RegisterType<IDbMisc, DbMisc>();
                Container.RegisterType<IDbOop, DbOop>();
                Container.RegisterType<IDbRls, DbRls>();
                Container.RegisterType<IDbSg, DbSg>();
                Container.RegisterType<IDbSg_F, DbSg_F>();
                Container.RegisterType<IDbSl, DbSl>();
                Container.RegisterType<IDbSs, DbSs>();
                Container.RegisterType<IDbUi, DbUi>();
                Container.RegisterType<IDbUr, DbUr>();
                Container.RegisterType<IDbZc, DbZc>();
                Container.RegisterType<IErrorLog, ErrorLog>();
                Container.RegisterType<IVTableManager, VTableManager>();
                Container.RegisterType<IDbPs, DbPs>();
                Container.RegisterType<IDbLc, DbLc>();
                Container.RegisterType<IDbLpsSummary, DbLpsSummary>();
                Container.RegisterType<IDbSvc, DbSvc>();
                Container.RegisterType<IDbLabel, DbLabel>();
                Container.RegisterType<IDb_TBL_MSG_LOG, Db_TBL_MSG_LOG>();
                Container.RegisterType<IDb_TBL_MSG_ERROR_LOG, Db_TBL_MSG_Error_Log>();
                Container.RegisterType<IDb_TBL_Port, Db_TBL_Port>();
                Container.RegisterType<IDb_TBL_ULLAGE_SWITCH_LOG, Db_TBL_Ullage_Switch_Log>();

                //SOH
                Container.RegisterType<IDbSoh, DbSoh>();
                Container.RegisterType<IDbSohEmail, DbSohEmail>();
                Container.RegisterType<IDbSohInstruction, DbSohInstruction>();
                Container.RegisterType<IDbSohSs, DbSohSs>();
                Container.RegisterType<IDbSohTemp, DbSohTemp>();
                Container.RegisterType<IDbSoundingType, DbSoundingType>();
                Container.RegisterType<IDbSysConfig, DbSysConfig>();
                Container.RegisterType<IDbHoPerson, DbHoPerson>();

                // 11_09_23 - Add TBL_Machinery_Log
                Container.RegisterType<IDbMachinery, DbMachinery>();
                Container.RegisterType<IDbTblMachineryLog, DbTblMachineryLog>();

               
                Container.RegisterType<IDbAtg, DbAtg>();
                Container.RegisterType<IContextualProvider, ContextualProvider>();
                Container.RegisterType<ICargoOperation, CargoOperation>();
                Container.RegisterType<ICargoOperationProductGrade, CargoOperationProductGrade>();
                Container.RegisterType<ICargoOperationProductGradeAdditive, CargoOperationProductGradeAdditive>();
                Container.RegisterType<ICargoOperationProductGradeTank, CargoOperationProductGradeTank>();
                Container.RegisterType<ICargoOperationProductGradeTankBeforeCargo, CargoOperationProductGradeTankBeforeCargo>();
                Container.RegisterType<ICargoOperationProductGradeTankAfterCargo, CargoOperationProductGradeTankAfterCargo>();

                // In Unity the later registration for a type replaces the earlier one, so ILog
                // resolves to the single Log instance given on the next line.
                Container.RegisterType<ILog, Log>();
                Container.RegisterInstance<ILog>(new Log());

            }
            catch (Exception ex)
            {
                DialogService.ShowAlert(ex.Message, "Container exception.", new[] {
                    "OK",
                });
            }


        }

        public async Task InitializeMessageTlvAsync()
        {
            // Creates the listener only on the first call; later calls leave the existing one and
            // its recipient list as they are.
            if (App.MessageListener == null)
            {
                App.MessageListener = new MessageListener();
                await App.MessageListener.InitializeRecipientListAsync();
            }
        }
#endif

        /// <summary>
        /// Builds one row cell per item. The bindings expect each item to have Label,
        /// ItemValue.Value, Suffix and IsVisible.
        /// </summary>
        private DataTemplate CreateItemValueTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemLabel = new Label
                {
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                // OneTime reads the label once when the cell binds; later changes to Label do not
                // reach the screen.
                itemLabel.SetBinding(Label.TextProperty, "Label", BindingMode.OneTime);

                var valueEditor = new Editor
                {
                    Keyboard = Keyboard.Plain,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Editor)),
                    AutoSize = EditorAutoSizeOption.TextChanges,
                    TextColor = (Color)Resources["Accent"],
                    MinimumHeightRequest = 80d
                };
                // TwoWay writes whatever the user types back into ItemValue.Value, so the item
                // reflects edits without a save step in the view.
                valueEditor.SetBinding(Editor.TextProperty, "ItemValue.Value", BindingMode.TwoWay);
                // Each cell made from this template attaches these handlers to its own editor.
                valueEditor.Focused += ItemFocused;
                valueEditor.Unfocused += ItemUnfocused;

                var suffixLabel = new Label
                {
                    FontAttributes = FontAttributes.Italic,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                suffixLabel.SetBinding(Label.TextProperty, "Suffix", BindingMode.OneTime);

                // Matches only the exact empty string. A null Suffix does not equal "", so that
                // label stays visible with no text.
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

                // Resources["..."] throws when the key is missing from the app's resources, and
                // that happens when a cell is built, not at start-up.
                var itemStack = new StackLayout
                {
                    Style = (Style)Resources["ItemRenderer"]
                };
                // Binds the whole row content to the item's IsVisible, so a hidden item still gets
                // a cell but shows nothing in it.
                itemStack.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
                itemStack.Children.Add(itemLabel);
                itemStack.Children.Add(valueEditor);
                itemStack.Children.Add(suffixLabel);

                var itemGrid = new Grid
                {
                    Style = (Style)Resources["GridItemRenderer"]
                };
                itemGrid.Children.Add(itemStack);

                return new ViewCell { View = itemGrid };
            });
        }
    }
}
