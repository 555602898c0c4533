/*
 * Builds the jobs page in code: a header row with search and buttons sits above a jobs list and
 * map pair with a busy overlay, all bound to the auto-wired view model.
 */
using AlviLin.Device.Foundation.Controls;
using AlviLin.Device.Models;
using AlviLin.Device.ViewModels;
using Prism.Mvvm;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device.Views
{
    public partial class JobsListPage : ContentPage
    {
        private SearchBar JobSearchBar;
        private Button ShowAll;
        private RadButton HeaderControlTemplate;
        private RadListView JobsMainList;
        private CustomMap MainMap;
        private Switch ClusterToggle;

        /// <summary>
        /// The Show All button is hidden whenever the list's bound filter descriptor count is zero.
        /// </summary>
        private void InitializeComponent()
        {
            JobSearchBar = new SearchBar { StyleId = "JobSearchBar" };
            ShowAll = new Button { StyleId = "ShowAll" };
            HeaderControlTemplate = new RadButton { StyleId = "HeaderControlTemplate" };
            JobsMainList = new RadListView { StyleId = "JobsMainList" };
            MainMap = new CustomMap { StyleId = "MainMap" };
            ClusterToggle = new Switch { StyleId = "ClusterToggle" };

            var resources = new ResourceDictionary();
            Resources = resources;

            var searchBarStyle = new Style(typeof(SearchBar));
            searchBarStyle.Setters.Add(new Setter { Property = SearchBar.TextColorProperty, Value = GetStaticResource("DarkTextColor") });
            searchBarStyle.Setters.Add(new Setter { Property = SearchBar.FontSizeProperty, Value = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(SearchBar)) });
            searchBarStyle.Setters.Add(new Setter { Property = BackgroundColorProperty, Value = GetStaticResource("LightBackgroundColor") });
            searchBarStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            searchBarStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            resources.Add("SearchBarStyle", searchBarStyle);

            var headerRadButtonStyle = new Style(typeof(RadButton));
            headerRadButtonStyle.Setters.Add(new Setter { Property = BackgroundColorProperty, Value = GetStaticResource("PrimaryDark") });
            headerRadButtonStyle.Setters.Add(new Setter { Property = RadButton.HorizontalContentAlignmentProperty, Value = Xamarin.Forms.TextAlignment.Start });
            headerRadButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(RadButton)) });
            headerRadButtonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            headerRadButtonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            headerRadButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = GetStaticResource("LightTextColor") });
            headerRadButtonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 2 });
            resources.Add("HeaderRadButtonStyle", headerRadButtonStyle);

            resources.Add("DisplayFormatConverter", new GroupHeaderDisplayFormatConverter());

            var groupHeaderTemplate = new DataTemplate(LoadGroupHeaderTemplate);
            resources.Add("GroupHeaderTemplate", groupHeaderTemplate);

            ViewModelLocator.SetAutowireViewModel(this, true);
            this.SetBinding(TitleProperty, "Title");
            BackgroundColor = (Color)GetStaticResource("LightBackgroundColor");

            // Header row: search, split view and show-all buttons
            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetRow(headerGrid, 0);

            JobSearchBar.Style = searchBarStyle;
            JobSearchBar.Placeholder = "Search Job";
            JobSearchBar.TextChanged += OnSearchBarTextChanged;
            JobSearchBar.SearchButtonPressed += OnSearchBarButtonPressed;
            Grid.SetColumn(JobSearchBar, 0);
            headerGrid.Children.Add(JobSearchBar);

            var splitViewsButton = new Button
            {
                Margin = new Thickness(2),
                BackgroundColor = (Color)GetStaticResource("AltBackgroundColor"),
                ImageSource = "split30.png",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 40,
                HeightRequest = 40,
                CommandParameter = JobsMainList
            };
            Grid.SetColumn(splitViewsButton, 1);
            splitViewsButton.SetBinding(IsVisibleProperty, "IsLandscape");
            splitViewsButton.SetBinding(Button.CommandProperty, "SplitViewsCommand");
            headerGrid.Children.Add(splitViewsButton);

            Grid.SetColumn(ShowAll, 2);
            ShowAll.Margin = new Thickness(2);
            ShowAll.HorizontalOptions = LayoutOptions.CenterAndExpand;
            ShowAll.VerticalOptions = LayoutOptions.CenterAndExpand;
            ShowAll.Clicked += ShowAll_OnClicked;
            ShowAll.Text = "Show All";
            ShowAll.FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Button));
            var noFilterTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("FilterDescriptors.Count"),
                Value = 0
            };
            noFilterTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            ShowAll.Triggers.Add(noFilterTrigger);
            headerGrid.Children.Add(ShowAll);

            // Jobs list column
            var jobsGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(2),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            Grid.SetColumn(jobsGrid, 0);
            jobsGrid.SetBinding(IsVisibleProperty, "IsDisplayJobs");
            jobsGrid.SetBinding(WidthRequestProperty, "ColumnWidth1");

            var listHeader = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = (Color)GetStaticResource("PrimaryDark"),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(listHeader, 0);

            HeaderControlTemplate.Style = headerRadButtonStyle;
            HeaderControlTemplate.FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(RadButton));
            HeaderControlTemplate.SetBinding(Button.TextProperty, new Binding("BindingContext.JobDetailsHeader", source: JobsMainList));
            HeaderControlTemplate.Margin = new Thickness(2, 1, 1, 1);
            HeaderControlTemplate.SetBinding(Button.CommandProperty, new Binding("BindingContext.OnCollapseExpandCommand", source: JobsMainList));
            HeaderControlTemplate.CommandParameter = JobsMainList;
            listHeader.Children.Add(HeaderControlTemplate);

            var groupByGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            var groupByLabel = new Label
            {
                Text = "Group By: ",
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)GetStaticResource("LightTextColor"),
                Margin = new Thickness(2, 0, 0, 0),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(groupByLabel, 0);
            groupByGrid.Children.Add(groupByLabel);

            var groupNameLabel = new Label
            {
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)GetStaticResource("LightTextColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(groupNameLabel, 1);
            groupNameLabel.SetBinding(Label.TextProperty, "GroupName");
            groupByGrid.Children.Add(groupNameLabel);

            listHeader.Children.Add(groupByGrid);
            jobsGrid.Children.Add(listHeader);

            Grid.SetRow(JobsMainList, 1);
            JobsMainList.SetBinding(RadListView.ItemsSourceProperty, "JobGridDataSource");
            JobsMainList.GroupHeaderTapped += OnGroupHeaderTapped;
            JobsMainList.SetBinding(WidthRequestProperty, "ColumnWidth1");
            JobsMainList.SetBinding(RadListView.GroupDescriptorsProperty, "GroupDescriptors", BindingMode.OneWayToSource);
            JobsMainList.SetBinding(RadListView.SortDescriptorsProperty, "SortDescriptors", BindingMode.OneWayToSource);
            JobsMainList.SetBinding(RadListView.FilterDescriptorsProperty, "FilterDescriptors", BindingMode.OneWayToSource);
            JobsMainList.GroupHeaderTemplate = groupHeaderTemplate;
            JobsMainList.SetValue(RadListView.SelectionModeProperty, Telerik.XamarinForms.DataControls.ListView.SelectionMode.Single);
            JobsMainList.Margin = new Thickness(0, 0, 3, 0);
            JobsMainList.SetBinding(RadListView.SelectedItemProperty, "SelectedItem", BindingMode.TwoWay);
            JobsMainList.HorizontalOptions = LayoutOptions.FillAndExpand;
            JobsMainList.VerticalOptions = LayoutOptions.FillAndExpand;
            JobsMainList.ItemTemplate = new DataTemplate(LoadJobItemTemplate);
            jobsGrid.Children.Add(JobsMainList);

            // Map column
            var mapGrid = new Grid
            {
                Padding = new Thickness(1),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)GetStaticResource("LightBackgroundColor")
            };
            Grid.SetColumn(mapGrid, 1);
            mapGrid.SetBinding(IsVisibleProperty, "IsDisplayMap");

            MainMap.MapType = Xamarin.Forms.GoogleMaps.MapType.Street;
            MainMap.SetBinding(WidthRequestProperty, "ColumnWidth1");
            MainMap.SetValue(CustomMap.MyLocationEnabledProperty, true);
            MainMap.SetValue(CustomMap.IsTrafficEnabledProperty, true);
            MainMap.SetBinding(CustomMap.JobLocationsProperty, "JobLocations");
            mapGrid.Children.Add(MainMap);

            var mapOverlay = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(5)
            };
            Grid.SetColumn(mapOverlay, 1);
            mapOverlay.SetBinding(IsVisibleProperty, "IsDisplayMap");

            var mapHeaderLabel = new Label
            {
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Bold
            };
            mapHeaderLabel.SetBinding(Label.TextProperty, "JobDetailsHeader");
            mapOverlay.Children.Add(mapHeaderLabel);

            ClusterToggle.VerticalOptions = LayoutOptions.Center;
            ClusterToggle.HorizontalOptions = LayoutOptions.Start;
            ClusterToggle.IsToggled = true;
            ClusterToggle.Toggled += ClusterToggle_OnToggled;
            mapOverlay.Children.Add(ClusterToggle);

            var splitGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(2),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            splitGrid.SizeChanged += OnSizeChanged;
            splitGrid.Children.Add(jobsGrid);
            splitGrid.Children.Add(mapGrid);
            splitGrid.Children.Add(mapOverlay);

            // Busy overlay
            var busyGrid = new Grid
            {
                BackgroundColor = (Color)GetStaticResource("LightBackgroundColor"),
                Opacity = 0.6,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            busyGrid.SetBinding(IsVisibleProperty, "IsBusy");
            busyGrid.Children.Add(new RadBusyIndicator
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsBusy = true,
                IsVisible = true
            });

            var bodyGrid = new Grid
            {
                RowSpacing = 1,
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(bodyGrid, 1);
            bodyGrid.Children.Add(splitGrid);
            bodyGrid.Children.Add(busyGrid);

            var rootGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)GetStaticResource("LightBackgroundColor"),
                RowDefinitions =
                {
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            rootGrid.Children.Add(headerGrid);
            rootGrid.Children.Add(bodyGrid);

            Content = rootGrid;
        }

        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // Falls back to the application-wide resources when the page dictionary lacks the key.
            return Application.Current.Resources[key];
        }
    }
}
