/*
 * Code-behind for a settings screen that turns entry text into whole numbers and asks the user to
 * confirm before handing database backup, email and log-purge actions to the bound view model.
 * Every handler reaches that view model through the ViewModel property, so the page's
 * BindingContext must already be set to a SettingsPageViewModel.
 */
using System;
using Telerik.XamarinForms.Primitives;
using AlviLin.Device.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Normalises numeric text to an integer string: "007" parses as 7 and is written back as
        /// "7", and "1e3" becomes "1000". Text that fails the double parse is left untouched.
        /// </summary>
        void OnTextChange(object sender, TextChangedEventArgs e)
        {
            var input = (Entry)sender;
            if (double.TryParse(e.NewTextValue, out var value))
            {
                int.TryParse($"{value}", out var intValue);
                input.Text = $"{intValue}";
            }
        }

        /// <summary>
        /// A hard cast, so a BindingContext of another type throws here, and a null BindingContext
        /// makes every handler below fail when it reads ViewModel.
        /// </summary>
        public SettingsPageViewModel ViewModel => (SettingsPageViewModel)BindingContext;

        async void OnDatabaseBackup(object sender, EventArgs e)
        {
            var confirm = await ViewModel.PageDialogService.DisplayAlertAsync("Confirmation", "Are you sure you want to overwrite existing Database Backup?",
                                                                              "Yes", "No");

            if (confirm)
                ViewModel.BackupDatabase();
        }

        async void OnEmailDbBackup(object sender, EventArgs e)
        {
            var confirm = await ViewModel.PageDialogService.DisplayAlertAsync("Confirmation",
                                                                              "Send Database Backup via email?",
                                                                              "Yes", "No");

            if (confirm)
                ViewModel.EmailDbBackup();
        }

        async void OnEmailAppLogs(object sender, EventArgs e)
        {
            var confirm = await ViewModel.PageDialogService.DisplayAlertAsync("Confirmation",
                                                                              "Send application logs via email?",
                                                                              "Yes", "No");

            if (confirm)
                ViewModel.EmailAppLogs();
        }

        /// <summary>
        /// PurgeActivityDays is read once for the prompt and again for the call, so the value shown
        /// is the one used only if it stays the same while the dialog is open.
        /// </summary>
        async void OnPushActivityLogs(object sender, EventArgs e)
        {
            var confirm = await ViewModel.PageDialogService.DisplayAlertAsync("Confirmation",
                                                                              $"Are you sure you want to purge activity logs older than {ViewModel.PurgeActivityDays} days?",
                                                                              "Yes", "No");

            if (confirm)
                await ViewModel.PushActivityLogs(ViewModel.PurgeActivityDays);
        }

        void OnSelectProfiles(object sender, EventArgs e)
        {
            ViewModel.SelectProfiles();
        }
    }
}
