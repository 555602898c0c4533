/*
 * Handles the jobs page's search bar, list group toggles and Show All button, which all drive the
 * shared JobsMainList.GroupViewState and restyle the ShowAll button to match. Hidden pairs with a
 * DarkButtonColor background and AltBackgroundColor text, while Expanded pairs with an
 * AltBackgroundColor background and HeaderColor text. Search text goes to the view model first,
 * and then the groups are opened or hidden.
 */
using AlviLin.Device.Foundation;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;
using AlviLin.Device.ViewModels;
using Plugin.Settings;
using AlviLin.Foundation;
using AlviLin.Foundation.DeviceStorage;
using Xamarin.Essentials;
using AlviLin.Device.Foundation.Controls;
using Telerik.XamarinForms.DataControls.ListView;

namespace AlviLin.Device.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobsListPage : ContentPage
    {
        async void OnSearchbarTextChanged(object sender, EventArgs e)
        {

            // Read before the view model call, so the check below tests the text from both before
            // and after that call.
            var txt = JobSearchBar.Text;
            bool keepOpen = false;

            // Sort list based on search (or clear it)
            (this.BindingContext as JobsListPageViewModel).OnSearchbarTextChanged(txt);

            // Keep the list open on every stroke except when the Bar is cleared
            if ((!string.IsNullOrEmpty(JobSearchBar.Text) || !string.IsNullOrEmpty(txt)))
            {
                keepOpen = true;
            }

            // Only a cleared bar hides the groups, and any other text expands them.
            if(keepOpen)
            {
                JobsMainList.GroupViewState = Telerik.XamarinForms.Primitives.ViewState.Expanded;
            }
            else
            {
                JobsMainList.GroupViewState = Telerik.XamarinForms.Primitives.ViewState.Hidden;
                ShowAll.BackgroundColor = (Color)App.Current.Resources["DarkButtonColor"];
                ShowAll.TextColor = (Color)App.Current.Resources["AltBackgroundColor"];
            }


        }

        async void OnListViewGroupExpandCollapse(object sender, ListViewGroupExpandStateChangedEventArgs e)
        {
            // Any single group expanding or collapsing gives the button its expanded styling,
            // whichever way that group moved.
            ShowAll.BackgroundColor = (Color)App.Current.Resources["AltBackgroundColor"];
            ShowAll.TextColor = (Color)App.Current.Resources["HeaderColor"];
        }

        /* https://www.telerik.com/forums/open/all-groups-by-default */
        void OnShowAllClicked(object sender, EventArgs e)
        {

            // Any state other than Expanded, such as Hidden, goes to the expand branch, so each
            // click flips between the two states.
            if (JobsMainList.GroupViewState == Telerik.XamarinForms.Primitives.ViewState.Expanded) // Collapse All
            {
                JobsMainList.GroupViewState = Telerik.XamarinForms.Primitives.ViewState.Hidden;
                ShowAll.BackgroundColor = (Color)App.Current.Resources["DarkButtonColor"];
                ShowAll.TextColor = (Color)App.Current.Resources["AltBackgroundColor"];
            }
            else // Expand All
            {
                JobsMainList.GroupViewState = Telerik.XamarinForms.Primitives.ViewState.Expanded;
                ShowAll.BackgroundColor = (Color)App.Current.Resources["AltBackgroundColor"];
                ShowAll.TextColor = (Color)App.Current.Resources["HeaderColor"];
            }
        }
    }
}
