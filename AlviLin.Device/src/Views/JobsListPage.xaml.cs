/*
 * Code-behind for a Xamarin.Forms page that shows jobs in a list next to a map. Page events are
 * passed to the view model read from BindingContext, usually along with the list control. The
 * constructor gives the view model the map and list controls, so BindingContext must already be a
 * JobsListPageViewModel once InitializeComponent returns. The toolbar is rebuilt each time the
 * page appears and on a change of orientation. Its title and map icon come from the view model's
 * display flags, and the finished collection is handed back to the view model.
 */
using System;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AlviLin.Device.ViewModels;

namespace AlviLin.Device.Views
{    
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class JobsListPage : ContentPage {
        /// <summary>
        /// Last size handled by OnSizeAllocated; starting at zero makes the first nonzero
        /// allocation count as a change.
        /// </summary>
        private double _width = 0;
        private double _height = 0;
        public JobsListPage (){
            InitializeComponent ();
            ViewModel.InitGrouping();
            ViewModel.MainMapObject = MainMap;
            ViewModel.JobListView = JobsMainList;
        }

        /// <summary>
        /// This is a cast, not a lookup, so it throws if BindingContext holds another type.
        /// </summary>
        public JobsListPageViewModel ViewModel => (JobsListPageViewModel)BindingContext;
            
        protected void OnSearchBarTextChanged(object sender, TextChangedEventArgs args) {
            var val = ((SearchBar) sender).Text;
            // Three or more trimmed characters filter on the text as typed. One or two characters
            // filter only when they parse as a long, so "42" filters by 42, "007" by "7", and "ab"
            // leaves the filter unchanged. Empty or blank text resets the filter.
            if (val.Trim().Length > 2) {
                ViewModel.RefreshGridFilter(val, JobsMainList);
            }           
            else if (val.Trim().Length > 0)
            {
                if (long.TryParse(val.Trim(), out long jobId))
                    ViewModel.RefreshGridFilter(string.Format("{0}", jobId), JobsMainList);
            }
            else
            {
                ViewModel.RefreshGridFilter(val, JobsMainList);
            }
         }

        protected void OnSearchBarButtonPressed(object sender, EventArgs eventArgs) {
            
            var val = ((SearchBar) sender).Text;
            // Pressing search filters at two or more trimmed characters, one fewer than typing
            // needs.
            if (val.Trim().Length > 1) {
                ViewModel.RefreshGridFilter(val, JobsMainList);
            }
        }
        protected override bool OnBackButtonPressed()
        {
            this.ViewModel?.Dispose();
            return base.OnBackButtonPressed();
        }

        void OnGroupHeaderTapped(object sender, GroupHeaderTapEventArgs e)
        {
            this.ViewModel.OnGroupHeaderTapped(sender);
        }

        private void ClusterToggle_OnToggled(object sender, ToggledEventArgs e)
        {
            // The cluster flag is set before RefreshMarkers is invoked, so the redraw sees the new
            // setting.
            this.MainMap.IsClusterEnabled = e.Value;
            MainMap.RefreshMarkers?.Invoke();
            this.ViewModel.ShowHideMarkers(this.JobsMainList, false);
        }

        private void ShowAll_OnClicked(object sender, EventArgs e)
        {
            this.JobSearchBar.Text = "";
            this.ViewModel.MainMap.FilterMarkers = null;
            this.ViewModel.RefreshGridFilter(this.JobSearchBar.Text, this.JobsMainList);
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            if (sender is Grid grid)
            {
                // Only a width that differs from the stored ScreenWidth triggers an orientation
                // update; any exception from SetOrientation is swallowed.
                if(this.ViewModel!= null && Math.Abs(this.Width - this.ViewModel.ScreenWidth) > 0)
                {
                    this.ViewModel.ScreenWidth = this.Width;
                    try {
                        bool isLandscape = Width > Height;
                        this.ViewModel?.SetOrientation(isLandscape, this.JobsMainList);
                    } catch { }
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated (width, height);
            // Repeated allocations of the same size are ignored, and the toolbar is rebuilt only
            // when the orientation differs from the view model's IsLandscape.
            if (this._width != width || this._height != height)
            {
                this._width = width;
                this._height = height;

                bool isLandscape = width > height;
                if (this.ViewModel.IsLandscape != isLandscape)
                {
                    // Either switch rebuilds here, since OnAppearing does not run on rotation.
                    RefreshToolBar();
                }
            }
        }

        private void RefreshToolBar()
        {
            // Clearing first keeps repeated rebuilds from stacking duplicate items.
            this.ToolbarItems.Clear();
            // Jobs only, or neither view shown, gives "My Jobs" with the pin icon. Map only gives
            // "Job Locations" with the job list icon. Both give "Jobs & Locations" with the pin
            // icon.
            var title = "My Jobs";
            var img = ViewModel.PinIcon;
            if (!this.ViewModel.IsDisplayJobs && this.ViewModel.IsDisplayMap)
            {
                img = ViewModel.JobListIcon;
                title = "Job Locations";
            }
            else if(this.ViewModel.IsDisplayJobs && this.ViewModel.IsDisplayMap)
            {
                title = "Jobs & Locations";
            }

            this.ViewModel.Title = title;
            var location = new ToolbarItem {
                Text = "Map",
                IconImageSource = ImageSource.FromFile(img),
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                Command = ViewModel.ShowHideMapCommand,
                CommandParameter= JobsMainList
            };

            var group = new ToolbarItem {
                Text = "Group Jobs",
                Order = ToolbarItemOrder.Secondary,
                Priority = 1,
                Command = ViewModel.GroupByCommand
            };
            
            // This item runs SortByCommand.
            var toggleCluster = new ToolbarItem
            {
                Text = "Sort Jobs",
                Order = ToolbarItemOrder.Secondary,
                Priority = 2,
                Command = ViewModel.SortByCommand
            };

            this.ToolbarItems.Add(location);
            this.ToolbarItems.Add(group);
            this.ToolbarItems.Add(toggleCluster);

            // The view model receives the page's own collection, not a copy.
            this.ViewModel.ToolbarItems = this.ToolbarItems;
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            RefreshToolBar();
        }
    }
}
