/*
 * Code-behind for a job detail page. It hands its barcode scanner, toolbar items and add button to
 * the JobDetailPageViewModel held in BindingContext, and routes button and scan events to that
 * view model. The view model calls back through its HasBackButton and EvaluateAddButton events to
 * show or hide the navigation bar and the add button. Back presses are caught and sent to the view
 * model's close logic instead of popping the page.
 */
using System;
using AlviLin.Device.ViewModels;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobDetailMainPage : ContentPage
    {
        /// <summary>
        /// BindingContext must already be a JobDetailPageViewModel once InitializeComponent
        /// returns; otherwise ViewModel is null and the subscriptions below throw.
        /// </summary>
        public JobDetailMainPage()
        {
            InitializeComponent();

            HasBackButton(this, false);

            ViewModel.HasBackButton += HasBackButton;
            ViewModel.Scanner = BarcodeScanner;
            ViewModel.ToolbarItems = ToolbarItems;
            ViewModel.AddButton = AddButton;
            ViewModel.AddTaskToolbarItem = new ToolbarItem
            {
                Priority = 0,
                Text = "Add Task",
                Order = ToolbarItemOrder.Primary
            };
            ViewModel.AddTaskToolbarItem.Clicked += OnAddJobItems;

            ViewModel.CloseToolbarItem = new ToolbarItem
            {
                Command = ViewModel.CloseCommand,
                Priority = 1,
                Text = "Close",
                Order = ToolbarItemOrder.Primary
            };

            ViewModel.EvaluateAddButton += EvaluateAddButton;
        }

        void EvaluateAddButton(bool isVisible) => AddButton.IsVisible = isVisible;

        /// <summary>
        /// One flag drives both the back button and the whole navigation bar, and it defaults to
        /// true.
        /// </summary>
        void HasBackButton(object sender, bool visible = true)
        {
            NavigationPage.SetHasBackButton(this, visible);
            NavigationPage.SetHasNavigationBar(this, visible);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Skips the update while BindingContext is still null.
            if (ViewModel != null)
            {
                // For an 800 by 480 allocation this gives ScreenHeight 470 and IsLandscape true; a
                // square size counts as portrait.
                ViewModel.ScreenHeight = height - 10;
                ViewModel.ScreenWidth = width;
                ViewModel.IsLandscape = width > height;
            }

        }

        public JobDetailPageViewModel ViewModel => (JobDetailPageViewModel)BindingContext;

        protected override bool OnBackButtonPressed()
        {
            HasBackButton(this, false);

            ViewModel.OnCloseCommand();

            // Returning true consumes the press, so the platform never pops the page itself.
            return true;
        }

        async void OnSaveAddedItems(object sender, EventArgs e)
        {
            try
            {
                // The finally block re-enables the save button and hides the indicator even if
                // AddSelectedTask throws.
                AdhocIndicator.IsVisible = true;
                BtnSaveAdhoc.IsEnabled = false;

                await ViewModel.TaskViewModel.AddSelectedTask();
            }
            finally
            {
                BtnSaveAdhoc.IsEnabled = true;
                AdhocIndicator.IsVisible = false;
            }
        }

        void OnCancelAddItems(object sender, EventArgs e) => ViewModel.TaskViewModel.CancelAddTask();

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            HasBackButton(this, true);
        }

        void OnTapped(object sender, EventArgs e) => HasBackButton(this, false);

        void OnCancelScan(object sender, EventArgs e) => ViewModel.CloseScanner();

        void OnApplyScan(object sender, EventArgs e) => ViewModel.ApplyScan();

        void OnStartScan(object sender, EventArgs e) => ViewModel.ResetScanner();

        void OnAddJobItems(object sender, EventArgs e)
        {
            ViewModel.ShowAdhocItemList();
            JobDetailTabs.Items[0].IsSelected = true;

        }

        void TriggerAdd(object sender, EventArgs e)
        {
            if (AddButton.IsVisible)
            {
                // The action is picked from the second toolbar item's text, so at least two items
                // must exist. Any text other than "Add Note" or "Add Photo" falls back to adding
                // job items.
                var content = ViewModel.ToolbarItems[1].Text;

                if (content == "Add Note")
                    ViewModel.TaskItemsViewModel.AddNote();
                else if (content == "Add Photo")
                    ViewModel.TaskItemsViewModel.AddPhoto();
                else
                    OnAddJobItems(sender, e);
            }
        }
    }
}
