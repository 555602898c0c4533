using System;
using System.Diagnostics.CodeAnalysis;
using AlviLin.DataDomain.Common;
using AlviLin.Device.Foundation;
using AlviLin.Device.Foundation.Utilities;
using Microsoft.Practices.Unity;
using Prism.Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace AlviLin.Device
{
    [SuppressMessage("ReSharper", "RedundantIfElseBlock")]
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        /* 
         * The Xamarin Forms XAML Previewer in Visual Studio uses System.Activator.CreateInstance.
         * This imposes a limitation in which the App class must have a default constructor. 
         * App(IPlatformInitializer initializer = null) cannot be handled by the Activator.
         */
        public App() : this(null)
        {
        }

        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        #region -- Prism Application methods / overrides --
        protected override void RegisterTypes()
        {
            // Services required by battery of core classes
            Container.RegisterType<IApplicationService, ApplicationService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IAttachmentService, AttachmentService>(new ContainerControlledLifetimeManager());

            // Services to be injected via Dependency Injection
            Container.RegisterType<IMediaService, MediaService>();
            Container.RegisterType<ILocationService, LocationService>();
            Container.RegisterType<ITimeClockFeature, TimeClockFeature>();
            Container.RegisterType<INotificationFeature, NotificationFeature>();
            
            // Register Pop Over widget with Navigation
            Container.RegisterTypeForNavigation<PopOverPage>();

            // Register Control Templates
            Container.RegisterTypeForNavigation<TextEntryTemplate>();
            Container.RegisterTypeForNavigation<BarCodeEntryTemplate>();
            Container.RegisterTypeForNavigation<TextBoxTemplate>();
            Container.RegisterTypeForNavigation<LabelTemplate>();
            Container.RegisterTypeForNavigation<RadioButtonTemplate>();
            Container.RegisterTypeForNavigation<SpacerTemplate>();
            Container.RegisterTypeForNavigation<LineTemplate>();
            Container.RegisterTypeForNavigation<ImageTemplate>();
            Container.RegisterTypeForNavigation<CheckBoxTemplate>();
            Container.RegisterTypeForNavigation<SliderTemplate>();
            Container.RegisterTypeForNavigation<DatePickerTemplate>();
            Container.RegisterTypeForNavigation<TimePickerTemplate>();
            Container.RegisterTypeForNavigation<GridTemplate2>();
            Container.RegisterTypeForNavigation<SegmentedControlTemplate>();
            Container.RegisterTypeForNavigation<DropdownTemplate>();
            Container.RegisterTypeForNavigation<RadioSelectionTemplate>();
            Container.RegisterTypeForNavigation<CheckListTemplate>();
            Container.RegisterTypeForNavigation<SignatureControlTemplate>();
            Container.RegisterTypeForNavigation<PasswordEntryTemplate>();
            Container.RegisterTypeForNavigation<RepeatingSetTemplate>();
            Container.RegisterTypeForNavigation<TemplateFrameLayout>();
            Container.RegisterTypeForNavigation<TemplateStackLayout>();
            Container.RegisterTypeForNavigation<TemplateScrollView>();
            Container.RegisterTypeForNavigation<TemplatePageHeader>();
            Container.RegisterTypeForNavigation<TemplateGridLayout>();
            Container.RegisterTypeForNavigation<TemplateGridDataLayout>();
            Container.RegisterTypeForNavigation<TemplateDataGrid>();

            // Graphing Controls
            Container.RegisterTypeForNavigation<ChartTemplate>();
            Container.RegisterTypeForNavigation<PieChartTemplate>();

            // Primary Controls
            Container.RegisterTypeForNavigation<MenuTemplate>();
            Container.RegisterTypeForNavigation<NavigationFolderTemplate>();
            Container.RegisterTypeForNavigation<SurveyFolderTemplate>();
            Container.RegisterTypeForNavigation<NavigationViewTemplate>();
            Container.RegisterTypeForNavigation<SurveyViewTemplate>();
            Container.RegisterTypeForNavigation<TabViewTemplate>();
            Container.RegisterTypeForNavigation<ViewSequenceTemplate>();
            Container.RegisterTypeForNavigation<ViewSequenceRepeaterTemplate>();

            Container.RegisterTypeForNavigation<CartTemplate>();

            // Nav Dialog
            Container.RegisterTypeForNavigation<NavigationDialogTemplate>();
        }

        protected override void OnInitialized()
        {    
#if RELEASE
            ApplicationInsights.Initialize(ApplicationSettings.Current.InstrumentationKey);
#endif
        }
        #endregion

        #region -- Drop-down item template --
        internal DataTemplate CreateDropdownItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemLayout = new StackLayout
                {
                    Style = (Style)Resources["ItemRenderer"]
                };
                itemLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible"));

                var captionLabel = new Label
                {
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                captionLabel.SetBinding(Label.TextProperty, new Binding("Label", BindingMode.OneTime));
                itemLayout.Children.Add(captionLabel);

                var valueGrid = new Grid
                {
                    BackgroundColor = (Color)Resources["LightBackgroundColor"]
                };
                valueGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var arrowLabel = new Label
                {
                    Text = "▾",
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(5, 5, 10, 5),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    BackgroundColor = Color.Transparent
                };
                valueGrid.Children.Add(arrowLabel);

                var picker = new Picker();
                picker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedItem", BindingMode.TwoWay));
                picker.SetBinding(Picker.ItemsSourceProperty, new Binding("ValidValueListItems"));
                picker.Focused += ItemFocused;
                picker.SelectedIndexChanged += OnSelectedChanged;
                picker.BackgroundColor = Color.Transparent;
                picker.ItemDisplayBinding = new Binding("ItemValue");
                picker.TextColor = Color.Transparent;
                picker.VerticalOptions = LayoutOptions.CenterAndExpand;
                valueGrid.Children.Add(picker);

                var valueLabel = new Label
                {
                    Style = (Style)Resources["ValuePlaceHolder"]
                };
                valueLabel.SetBinding(Label.TextProperty, new Binding("SelectedValue"));
                valueGrid.Children.Add(valueLabel);

                itemLayout.Children.Add(valueGrid);

                var suffixLabel = new Label
                {
                    FontAttributes = FontAttributes.Italic,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                suffixLabel.SetBinding(Label.TextProperty, new Binding("Suffix", BindingMode.OneTime));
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
                itemLayout.Children.Add(suffixLabel);

                var itemGrid = new Grid
                {
                    Style = (Style)Resources["GridItemRenderer"]
                };
                itemGrid.Children.Add(itemLayout);

                return new ViewCell { View = itemGrid };
            });
        }
        #endregion
    }
}
