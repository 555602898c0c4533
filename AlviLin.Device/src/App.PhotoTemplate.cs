using Prism.Unity;
using Xamarin.Forms;
using Prism;
using Prism.Ioc;
using AlviLin.Device.Foundation;
using AlviLin.Device.ViewModels;
using AlviLin.Device.Views;
using Xamarin.Essentials;
using Plugin.Iconize;
using Unity;
using System;
using AlviLin.Device.Resources;

namespace AlviLin.Device
{
    public partial class App : PrismApplication
    {
#if LEFT_OUT // members of another app: their types exist nowhere in this tree
        /* 
         * The Xamarin Forms XAML Previewer in Visual Studio uses System.Activator.CreateInstance.
         * This imposes a limitation in which the App class must have a default constructor. 
         * App(IPlatformInitializer initializer = null) cannot be handled by the Activator.
         */
        public App() : this(null) { }

        public App(IPlatformInitializer initializer) : base(initializer) { }

        protected override void OnInitialized()
        {
            InitializeComponent();
            InitDependencyInjection();
            // Navigation runs only after component init and the extra view-model mapping, so the
            // first page can resolve its view models; the absolute URI makes AlviLinView the root
            // of the navigation stack.
            NavigationService.NavigateAsync(new Uri("/AlviLinView", UriKind.Absolute));
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Services
            containerRegistry.RegisterInstance<IToastMsg>((IToastMsg)DependencyService.Get<IToastMsg>());

            // Each service comes from the Xamarin.Forms DependencyService and is registered as a
            // single instance, so every resolve returns that same object for the app's lifetime.
            containerRegistry.RegisterInstance<INSurveyService>((INSurveyService)DependencyService.Get<INSurveyService>());
            containerRegistry.RegisterInstance<INSurveyItemService>((INSurveyItemService)DependencyService.Get<INSurveyItemService>());
            containerRegistry.RegisterInstance<INTokenService>((INTokenService)DependencyService.Get<INTokenService>());
            containerRegistry.RegisterInstance<INEventLogService>((INEventLogService)DependencyService.Get<INEventLogService>());
            containerRegistry.RegisterInstance<IOfflineSyncService>((IOfflineSyncService)DependencyService.Get<IOfflineSyncService>());

            containerRegistry.RegisterInstance<ILocationService>((ILocationService)DependencyService.Get<ILocationService>());

            // Repositories
            containerRegistry.RegisterInstance<ISettingsRepository>((ISettingsRepository)DependencyService.Get<ISettingsRepository>());

            // ViewModels
            containerRegistry.RegisterForNavigation<AlviLinView, AlviLinViewModel>();
            containerRegistry.RegisterForNavigation<AlviLinSignature, AlviLinSignatureViewModel>();
            containerRegistry.RegisterForNavigation<AlviLinItemView, AlviLinItemViewModel>();
            containerRegistry.RegisterForNavigation<AlviLinRating, AlviLinRatingViewModel>();
            containerRegistry.RegisterForNavigation<AlviLinPhotoCapture, AlviLinPhotoCaptureViewModel>();
            containerRegistry.RegisterForNavigation<AlviLinSettings, AlviLinSettingsViewModel>();
        }

        private void InitDependencyInjection()
        {
            // The signature canvas is not a navigation page, so it is mapped to
            // AlviLinSignatureViewModel by hand; it shares that view-model type with the
            // AlviLinSignature page.
            Container.Resolve<IUnityContainer>().Resolve<IViewModelLocator>().Register<AlviLinSignatureCanvas, AlviLinSignatureViewModel>();
        }

#endif

        /* NOTE: This section provides a way to load a DataTemplate programatically. */

        private object CreatePhotoTemplate()
        {
            // Label of each item.
            Label label = new Label
            {
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium"),
                LineBreakMode = LineBreakMode.WordWrap
            };
            // OneTime binding: the label text is read once when the cell binds and later changes
            // to Label are not shown.
            label.SetBinding(Label.TextProperty, new Binding { Mode = BindingMode.OneTime, Path = "Label" });

            // PhotoItem.
            Image photo = new Image
            {
                MinimumWidthRequest = 100,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFit,
                Triggers = {
                    new DataTrigger(typeof(Image))
                    {
                        // When Photo equals the placeholder file name the image is hidden, leaving
                        // the grid background and the camera button visible instead.
                        Binding = new Binding("Photo"),
                        Value = "ic_stat_ic_notification.png",
                        Setters = {
                            new Setter { Property = VisualElement.IsVisibleProperty, Value = false }
                        }
                    }
                }
            };
            photo.SetBinding(Image.SourceProperty, new Binding("Photo"));
            photo.SetValue(Grid.ColumnProperty, 0);
            photo.Focused += ItemFocused;
            photo.Unfocused += ItemUnfocused;

            // This hidden entry carries the same Photo binding so that a change to the photo value
            // raises TextChanged, routing it to OnValueChanged; the image itself has no such
            // event.
            Entry photoEntry = new Entry { IsVisible = false };
            photoEntry.SetBinding(Entry.TextProperty, new Binding("Photo"));
            photoEntry.TextChanged += OnValueChanged;
            photoEntry.SetValue(Grid.ColumnProperty, 0);

            IconButton clearButton = new IconButton
            {
                Style = (Style)Resources["IconizeButtonStyle"],
                TextColor = Color.Red,
                Text = "ep-cross",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            clearButton.Clicked += OnClearImage;

            IconButton viewButton = new IconButton
            {
                Style = (Style)Resources["IconizeButtonStyle"],
                TextColor = Color.Green,
                Text = "ep-download",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            viewButton.Clicked += OnViewPhoto;

            IconButton pickButton = new IconButton
            {
                Style = (Style)Resources["IconizeButtonStyle"],
                Text = "ep-folder-images",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            pickButton.Clicked += OnPickPhoto;

            // The three photo buttons share one grid cell and are kept apart only by their
            // vertical options: clear at the top, view centred, pick at the bottom.
            Grid photoButtons = new Grid
            {
                MinimumWidthRequest = 50,
                Children = { clearButton, viewButton, pickButton }
            };
            photoButtons.SetValue(Grid.ColumnProperty, 1);

            IconButton cameraButton = new IconButton
            {
                Style = (Style)Resources["IconizeButtonStyle"],
                Text = "ep-camera",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End
            };
            cameraButton.Clicked += OnShowCamera;
            // The camera button sits in the photo's column, bottom-left, so it overlaps the image.
            cameraButton.SetValue(Grid.ColumnProperty, 0);

            // Tap and click recognizers both open the camera, so a tap or a click anywhere on the
            // photo grid acts like the camera button.
            TapGestureRecognizer tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += OnShowCamera;
            ClickGestureRecognizer clickRecognizer = new ClickGestureRecognizer();
            clickRecognizer.Clicked += OnShowCamera;

            // The star column gives the image all remaining width; the auto column sizes to the
            // button stack.
            Grid photoGrid = new Grid
            {
                HeightRequest = 200,
                BackgroundColor = (Color)Resources["LightBackgroundColor"],
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Children = { photo, photoEntry, photoButtons, cameraButton }
            };
            photoGrid.GestureRecognizers.Add(tapRecognizer);
            photoGrid.GestureRecognizers.Add(clickRecognizer);

            // Suffix label.
            Label suffixLabel = new Label
            {
                FontAttributes = FontAttributes.Italic,
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Micro"),
                LineBreakMode = LineBreakMode.WordWrap,
                Triggers = {
                    new Trigger(typeof(Label))
                    {
                        // The suffix label hides when its text is exactly the empty string; a null
                        // Suffix does not match this trigger value.
                        Property = Label.TextProperty,
                        Value = "",
                        Setters = {
                            new Setter { Property = VisualElement.IsVisibleProperty, Value = false }
                        }
                    }
                }
            };
            // Suffix is bound OneTime like the item label, so it is read once per binding.
            suffixLabel.SetBinding(Label.TextProperty, new Binding { Mode = BindingMode.OneTime, Path = "Suffix" });

            StackLayout layout = new StackLayout
            {
                Style = (Style)Resources["ItemRenderer"],
                Children = { label, photoGrid, suffixLabel }
            };
            // Visibility is bound to IsVisible on the item, letting the item hide its whole cell
            // content while the cell itself stays in the list.
            layout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible"));

            Grid grid = new Grid
            {
                Style = (Style)Resources["GridItemRenderer"],
                Children = { layout }
            };

            return new ViewCell {
                View = grid
            };
        }
    }
}
