/*
 * Sets up the Prism application and hosts the shared event handlers for job task item controls.
 * Prism calls RegisterTypes before OnInitialized, so the services and the named page routes exist
 * before startup navigation runs. Startup then navigates through those route names to the login
 * page. The other handlers all read a JobTaskItemModel from the sender's BindingContext and
 * respond in one of three ways: they hand work to that model's callbacks, write captured photos,
 * dates and times back into it, or run CheckProgress. CheckProgress compares the current value
 * with OrigValue and, on the first real change, sets ValueChanged and raises StartTaskProgress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using Prism.Navigation;
using Prism.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.Iconize;
using Plugin.Iconize.Fonts;
using Plugin.Media;
using Plugin.Media.Abstractions;

using AlviLin.Device.Foundation;
using AlviLin.Device.Foundation.Auth;
using AlviLin.Device.Models;
using AlviLin.Device.Services;
using AlviLin.Device.Stores;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.DataStores;
using AlviLin.Device.Interfaces.Logging;
using AlviLin.Device.Views;
using AlviLin.Device.ViewModels;
using AlviLin.DataDomain.Common.Models;
using Xamarin.Forms.Internals;
using AlviLin.Device.Foundation.Controls;

namespace AlviLin.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Set to true only in OnStart; nothing else in this class reads or resets it.
        /// </summary>
        protected static bool IsInitialized = false;

        public App(IPlatformInitializer initializer = null) : base(initializer)
        {
          LogDebug("App() .. constructing ... done");
        }

        protected override void Initialize()
        {
          LogDebug("App.Initialize()");

          base.Initialize();
        }

        protected override async void OnInitialized()
        {
          LogDebug("App.OnInitialized()");

          InitializeComponent();
      
          LogDebug("App.OnInitialized()... checking resources");
          // The "fromMain" flag travels with the startup navigation, so the pages on that route
          // receive it in their navigation parameters.
          NavigationParameters param = new NavigationParameters();
          param.Add("fromMain", true);

          // Set the Icon Modules
          Iconize.With(new EntypoPlusModule());

          // Each segment is a route name registered in RegisterViewModels: "Index" maps to
          // MainPage, "Navigation" to NavigationPage and "LoginPage" to LoginPage, building that
          // page stack in that order.
          await NavigationService.NavigateAsync("Index/Navigation/LoginPage", param);

          LogDebug("App.OnInitialized()... done");

          // Log the Application Timing
          ViewModelBase.LogAppTiming(ActivityType.ApplicationOpened);
        }

        protected override void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
          LogDebug("App.RegisterRequiredTypes()");

          base.RegisterRequiredTypes(containerRegistry);
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
          LogDebug("App.RegisterTypes()");

          RegisterServices(containerRegistry);
          RegisterViewModels(containerRegistry);

          LogDebug("App.RegisterTypes() .. Done");
        }

        private void RegisterViewModels(IContainerRegistry containerRegistry)
        {
          // NavigationPage is registered without a view model, so the "Navigation" segment only
          // supplies the navigation container.
          containerRegistry.RegisterForNavigation<NavigationPage>("Navigation");

          // Main Page
          containerRegistry.RegisterForNavigation<MainPage, MainPageViewModel>("Index");

          // Login Page
          containerRegistry.RegisterForNavigation<LoginPage, LoginPageViewModel>("LoginPage");

          // Home Page
          containerRegistry.RegisterForNavigation<HomePage, HomePageViewModel>("HomePage");

          // Job List Page
          containerRegistry.RegisterForNavigation<JobsListPage, JobsListPageViewModel>("JobsListPage");

          // System Page
          containerRegistry.RegisterForNavigation<SystemPage, SystemPageViewModel>("SystemPage");

          // Database Page
          containerRegistry.RegisterForNavigation<DatabasePage, DatabasePageViewModel>("DatabasePage");

          // Settings Page
          containerRegistry.RegisterForNavigation<SettingsPage, SettingsPageViewModel>("SettingsPage");

          // Help Page
          containerRegistry.RegisterForNavigation<HelpPage, HelpPageViewModel>("HelpPage");

          // About Page
          containerRegistry.RegisterForNavigation<AboutPage, AboutPageViewModel>("AboutPage");

          // Sync Page
          containerRegistry.RegisterForNavigation<SyncModalPage, SyncModalPageViewModel>("SyncModalPage");

          // Job Detail Page
          containerRegistry.RegisterForNavigation<JobDetailMainPage, JobDetailPageViewModel>("JobDetailMainPage");
        }

        private void RegisterServices(IContainerRegistry containerRegistry)
        {
          // Singletons are created once and shared by every resolution; the plain Register calls
          // below give a new instance each time one is resolved.
          containerRegistry.RegisterSingleton<IAlviLinLoggingService, AlviLinLoggingService>();
          containerRegistry.RegisterSingleton<IAuthenticationService, AuthenticationService>();
          containerRegistry.RegisterSingleton<IDeviceDbContextService, DeviceDbContextService>();
          containerRegistry.RegisterSingleton<ISyncService, SyncService>();

          containerRegistry.RegisterSingleton<ITaskRuleService, TaskRuleService>();
          containerRegistry.RegisterSingleton<ILocationService, AlviLinLocationService>();
          containerRegistry.RegisterSingleton<IHousekeeper, HousekeepingService>();

          containerRegistry.Register<IAlviLinUserDataStore, AlviLinUserDataStore>();
          containerRegistry.Register<IConfigurationDataStore, ConfigurationDataStore>();
          containerRegistry.Register<IWorkflowDataStore, WorkflowDataStore>();

          containerRegistry.Register<IJobDataStore, JobDataStore>();
          containerRegistry.Register<IJobItemDataStore, JobItemDataStore>();
          containerRegistry.Register<ISyncDataStore, SyncDataStore>();
          containerRegistry.Register<IJobBackgroundSyncDataStore, JobBackgroundSyncDataStore>();

          containerRegistry.Register<IJobEventDataStore, JobEventDataStore>();
          containerRegistry.Register<IUserActivityDataStore, UserActivityDataStore>();

          // SyncService is mapped here a second time, as the push handler for both downloads and
          // uploads, through transient registrations separate from the ISyncService singleton.
          containerRegistry.Register<IPushDataHandler<JobDownload>, SyncService>();
          containerRegistry.Register<IPushDataHandler<JobUpload>, SyncService>();
          containerRegistry.Register<IUserValidator, UserValidator>();
          containerRegistry.Register<IApiClientService, ApiClientService>();
          containerRegistry.Register<IFileDownloadService, FileDownloadService>();
          containerRegistry.Register<IFileUploadService, FileUploadService>();

          containerRegistry.Register<IAlviLinSettings, AlviLinSettings>();
        }

        protected override void OnStart()
        {
          // Handle when your app starts
          LogDebug("App.OnStart() .. ");

          // Runs after OnInitialized has started navigation, so a true value means the platform
          // has reported the app as started.
          IsInitialized = true;
        }

        protected override void OnSleep()
        {
          // Handle when your app sleeps

          LogDebug("App.OnSleep() .. ");
        }

        protected override void OnResume()
        {
          // Handle when your app resumes
          LogDebug("App.OnResume() .. ");
        }

        /// <summary>
        /// Returns early if the tapped view is not bound to a JobTaskItemModel; past that check,
        /// the finally block runs HasBackButton with false on every path, including the no-camera
        /// early return and any caught exception.
        /// </summary>
        public async void OnShowCamera(object sender, EventArgs e)
        {
            MediaFile file = null;
            // Collects temporary files to remove in finally, so cleanup also happens when copying
            // fails part way.
            var paths = new List<string>();
            var btn = (View)sender;
            var model = btn.BindingContext as JobTaskItemModel;

            if (model == null) return;

            try
            {
                // The media plugin must be initialized before its availability flags are read.
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert("No Camera", ":( No camera available.", "OK");
                    return;
                }

                // "hh" is the 12-hour field without an AM/PM marker, so a capture at 14:05:09 UTC
                // gives a time part of 02-05-09.
                var ts = DateTime.UtcNow.ToString("dd-MM-yyyy_hh-mm-ss");
                var cameraParams = new StoreCameraMediaOptions
                {
                    Directory = "TempFiles",
                    Name = $"{model.TaskName}_{model.TaskItemKey}_{model.CurrentUserName}_{ts}.png",
                    CompressionQuality = AlviLinSettings.PhotoCompression[model.Settings.CompressionQuality],
                    PhotoSize = (Plugin.Media.Abstractions.PhotoSize)model.Settings.PhotoSize,
                    SaveToAlbum = model.Settings.SaveToAlbum
                };

                // A null result means the user dismissed the camera, so nothing is copied and only
                // the finally block runs.
                file = await CrossMedia.Current.TakePhotoAsync(cameraParams);
                if (file == null)
                    return;

                // Takes the text after the last directory separator, for example
                // "/x/TempFiles/a.png" gives "a.png"; with no separator, LastIndexOf returns -1
                // and the whole path is kept.
                var fileName = file.Path.Substring(file.Path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                var newLocation = Path.Combine(model.FilePath, fileName ?? "");

                // Copies into the task's own folder, overwriting any file of the same name, so the
                // working file can be deleted afterwards.
                System.IO.File.Copy(file.Path, newLocation, true);

                // The model now points at the copy, which is what CheckProgress compares against
                // OrigValue for photo controls.
                model.Photo = newLocation;

                LogDebug("New File Location = " + model.Photo);

                // The album copy is kept when saving to the album is on; otherwise it is deleted
                // along with the working file. Empty entries are skipped by the delete loop.
                if (!cameraParams.SaveToAlbum)
                    paths.Add(file.AlbumPath);
                // The working file is always queued for deletion, because model.Photo no longer
                // refers to it.
                paths.Add(file.Path);

                file.Dispose();

            }
            catch (Exception ex)
            {
              LogDebug(string.Format("{0}", ex));
            }
            finally
            {
                model.HasBackButton?.Invoke(this, false);

                // Delete errors are caught separately so a failed cleanup is only logged and does
                // not throw out of the async void handler.
                if (paths.Any())
                    try
                    {
                        foreach (var path in paths.Where(p => !string.IsNullOrEmpty(p)))
                            System.IO.File.Delete(path);
                    }
                    catch (Exception ex)
                    {
                        LogDebug(ex.Message);
                    }
    
            }
        }

        /// <summary>
        /// Same flow as OnShowCamera, but for a photo picked from the library: the file keeps its
        /// own extension and its name goes through AFileService.HandleSpecialChars before the copy.
        /// </summary>
        public async void OnPickPhoto(object sender, EventArgs e)
        {
            var btn = (View)sender;
            var model = btn.BindingContext as JobTaskItemModel;

            if (model == null) return;

            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert("Photos Not Supported",
                        ":( Permission not granted to photos.", "OK");
                    return;
                }

                var ts = DateTime.UtcNow.ToString("dd-MM-yyyy_hh-mm-ss");
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    CompressionQuality = AlviLinSettings.PhotoCompression[model.Settings.CompressionQuality],
                    PhotoSize = (Plugin.Media.Abstractions.PhotoSize)model.Settings.PhotoSize
                });

                if (file == null) return;

                // Copying only happens when the picked path exists on disk; otherwise the model is
                // left unchanged.
                if (System.IO.File.Exists((file == null ? "" : file.Path)))
                {
                    var currName = file.Path.Substring(file.Path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    // Keeps the text after the last dot, so "img.jpeg" gives "jpeg"; a name with
                    // no dot keeps the whole name as the extension.
                    var extName = currName.Substring(currName.LastIndexOf('.') + 1);
                    // Builds the name from task name, item key, user name and the UTC timestamp,
                    // for example "Inspect_12_tech_02-05-09" time part plus ".jpeg".
                    var fileName = $"{model.TaskName}_{model.TaskItemKey}_{model.CurrentUserName}_{ts}.{extName}";
                    var newFileName = AFileService.HandleSpecialChars(fileName);
                    var newLocation = Path.Combine(model.FilePath, newFileName);

                    System.IO.File.Copy(file.Path, newLocation, true);

                    model.Photo = newLocation;

                    LogDebug("New File Location = " + model.Photo);

                    // The picked file is deleted once its copy is in the task folder.
                    System.IO.File.Delete((file == null ? "" : file.Path));
                }

                file.Dispose();

            }
            catch (Exception ex)
            {
                LogDebug(string.Format("ERROR >> {0}", ex));
            }
            finally
            {
                // Runs on every path once a model was found, as in OnShowCamera.
                model.HasBackButton?.Invoke(this, false);
            }
        }

        /// <summary>
        /// Does no drawing itself; it passes the sender and model to the model's ShowSignatureBox
        /// callback, and does nothing when the BindingContext is not a JobTaskItemModel.
        /// </summary>
        public void OnGetSignature(object sender, EventArgs e)
        {
            var btn = (View)sender;

            if (btn.BindingContext is JobTaskItemModel model)
            {
                // Display the Signature Box
                model.ShowSignatureBox?.Invoke(sender, model);
            }
        }

        /// <summary>
        /// The sender is cast to Button, so this handler is only for Button controls; the scanner
        /// itself is shown by whatever the model's ShowBarcodeScanner callback does.
        /// </summary>
        void OnShowBarcodeScanner(object sender, EventArgs e)
        {
            var btn = (Button)sender;

            if (btn.BindingContext is  JobTaskItemModel model)
            {
                // Pass the call back to the Job Detail Page
                model.ShowBarcodeScanner.Invoke(sender, model);
            }
        }

        /// <summary>
        /// Resets both the stored value and the displayed image; CheckProgress is not called here.
        /// </summary>
        public void OnClearImage(object sender, EventArgs e)
        {
            var btn = (View)sender;
            if (btn.BindingContext is JobTaskItemModel model)
            {
                model.ItemValue.Value = null;
                model.Photo = JobTaskItemModel.DefaultPhoto;
            }
        }

        /// <summary>
        /// Prepares date and time pickers when they gain focus, after first raising the model's
        /// ItemFocused callback; other control types only get that callback.
        /// </summary>
        void ItemFocused(object sender, FocusEventArgs e)
        {
            var entry  = (View)sender;
            var model  = entry.BindingContext as JobTaskItemModel;
            if (model == null) return;
         
                model.ItemFocused?.Invoke(sender, model);

                // Control names are compared in upper case, so "DatePicker" and "DATEPICKER" take
                // the same branch.
                var control = model.TaskItem.DisplayedControlType.Name.ToUpper();
                if (control == "TIMEPICKER 12HR" || control == "TIMEPICKER 24HR")
                {
                    // DateTime.MinValue.TimeOfDay is 00:00:00, so a stored time of midnight counts
                    // as not set.
                    model.NotSet = (model.TimeValue == DateTime.MinValue.TimeOfDay);
                    ((CustomTimePicker)sender).BindingItem = model;

                }
                else if (control == "DATEPICKER")
                {
                    // Parse the stored Date Value
                    CustomDatePicker date = (CustomDatePicker)sender;
                    // A failed parse leaves dt as DateTime.MinValue, so an unparsable value takes
                    // the same branch as an empty one.
                    DateTime.TryParse(model.ItemValue.Value ?? "", out DateTime dt);
                    if (string.IsNullOrWhiteSpace(model.ItemValue.Value) || dt == DateTime.MinValue) {
                        
                        // Clear and set the Current Date
                        date.Date = DateTime.MinValue;
                        // With no stored date, the picker shows today but Selected stays false,
                        // marking that no date has been chosen yet.
                        date.Selected = false;
                        date.Date = DateTime.Today;
                    }
                    else {
                        // A null result from the converter leaves the picker's date and selection
                        // unchanged.
                        var value = Foundation.Converters.DateValueConverter.ConvertToLocalDate(model.ItemValue.Value);
                        if (value != null)
                        {
                            // From here on, this picker's Unfocused event no longer calls
                            // ItemUnfocused.
                            date.Unfocused -= ItemUnfocused;
                            date.Date = value.Value;
                            date.Selected = true;
                        }
                    }
                    date.BindingItem = model;
                }
        }

        /// <summary>
        /// Writes a picker's or entry's final value back into the model when focus leaves, then
        /// raises ItemUnFocused and runs CheckProgress.
        /// </summary>
        void ItemUnfocused(object sender, EventArgs e)
        {
            var selected = (View)sender;
            var model = selected.BindingContext as JobTaskItemModel;
            if (model == null) return;

                var control = model.TaskItem.DisplayedControlType.Name.ToUpper();
                if (control == "DATEPICKER")
                {
                    var d = (CustomDatePicker)sender;
                    model.DateValue = d.Date;
                    // The picked date goes through its round-trip "o" string into
                    // ConvertToUtcDateTime, so ItemValue holds the converted form while
                    // DateDisplay keeps day-month-year for display.
                    model.ItemValue.Value = Foundation.Converters.DateValueConverter.ConvertToUtcDateTime(d.Date.ToString("o"));
                    model.DateDisplay = d.Date.ToString("dd-MM-yyyy");
                }
                else if (control == "NUMERICREFERENCE")
                {
                    // Clears text that does not parse as a double in the current culture, for
                    // example "12a" becomes "" while "3.5" is kept.
                    if (!double.TryParse(model.ItemValue.Value, out double n))
                    {
                        model.ItemValue.Value = "";
                    }
                }
                else if (control == "TIMEPICKER 12HR" || control == "TIMEPICKER 24HR")
                {
                    var t = (CustomTimePicker)sender;
                    model.TimeValue = t.Time;
                    // TimeSpan.ToString gives the constant format, for example 09:30:00.
                    model.ItemValue.Value = t.Time.ToString();

                    model.NotSet = (model.TimeValue == DateTime.MinValue.TimeOfDay);
                }

                model.ItemUnFocused?.Invoke(sender, model);
                CheckProgress(sender, model);
            
        }

        /// <summary>
        /// Raised for selection controls; the model callback runs before CheckProgress, as in the
        /// other change handlers.
        /// </summary>
        void OnSelectedChanged(object sender, EventArgs e)
        {
            var selected = (View)sender;
            var model = selected.BindingContext as JobTaskItemModel;
            if (model == null) return;
           
                model.ItemSelectedChanged?.Invoke(sender, model);
                CheckProgress(sender, model);
            
        }

        /// <summary>
        /// Switch changes reuse the ItemUnFocused callback rather than a toggle-specific one.
        /// </summary>
        void SwitchToggled(object sender, ToggledEventArgs e)
        {
            var selected = (View)sender;
            var model = selected.BindingContext as JobTaskItemModel;
            if (model == null) return;
          
                model.ItemUnFocused?.Invoke(sender, model);
                CheckProgress(sender, model);
            
        }

        /// <summary>
        /// Runs on every text change, but CheckProgress returns at once after the first change is
        /// recorded, so later keystrokes do no comparison.
        /// </summary>
        void OnValueChanged(object sender, TextChangedEventArgs e)
        {
            var selected = (View)sender;
            var model = selected.BindingContext as JobTaskItemModel;
            if (model == null) return;
          
                CheckProgress(sender, model);
            
        }

        /// <summary>
        /// Resets all value fields to their not-set state, including a midnight TimeValue with
        /// NotSet true, then lets CheckProgress compare the empty value with OrigValue.
        /// </summary>
        void OnClearValue(object sender, EventArgs e)
        {
            var selected = (View)sender;
            if (selected.BindingContext is JobTaskItemModel model)
            {
                 model.ItemValue.Value = null;
                model.DateDisplay = null;
                model.DateValue = null;
                model.TimeValue = DateTime.MinValue.TimeOfDay;
                model.NotSet = true;

                CheckProgress(sender, model);
            }
        }

        /// <summary>
        /// Checks to see if the change is different from the original loaded
        //  value and then fires off the Task Status update
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="model"></param>
        void CheckProgress(object sender, JobTaskItemModel model)
        {
            // ValueChanged acts as a one-way latch: once true, StartTaskProgress is never raised
            // again for this model from here.
            if (model.ValueChanged) return;

            var keepGoing = false;
            if (model.DisplayedControlType.Name.Equals("SIGNATUREBOX", StringComparison.OrdinalIgnoreCase)
                || model.DisplayedControlType.Name.Equals("PHOTOCAPTURE", StringComparison.OrdinalIgnoreCase))
            {
                // The default placeholder image counts as no photo, so a cleared photo matches an
                // empty OrigValue and is not treated as a change.
                var photo =  (model.Photo??"").Equals(JobTaskItemModel.DefaultPhoto) ? "" : model.Photo;
                keepGoing = !(photo ?? "").Equals(model.OrigValue ?? "", StringComparison.OrdinalIgnoreCase);
            }
            else if (model.DisplayedControlType.Name.Equals("CHECKBOX", StringComparison.OrdinalIgnoreCase))
            {
                // An empty checkbox value never counts as a change.
                if (!string.IsNullOrEmpty( model.ItemValue.Value))
                {
                    var origValue = (model.OrigValue ?? "").Equals("true", StringComparison.OrdinalIgnoreCase);
                    var newValue = (model.ItemValue.Value ?? "").Equals("true", StringComparison.OrdinalIgnoreCase);
                    // Both sides are reduced to true or false first; for example OrigValue null
                    // with value "True" compares "True" with "False" and counts as a change, while
                    // value "false" with OrigValue null does not.
                    keepGoing = !$"{newValue}".Equals($"{origValue}", StringComparison.OrdinalIgnoreCase);
                }
            }
            else
            {
                // Other controls compare text case-insensitively, with null treated as empty, so
                // "abc" against "ABC" is not a change.
                keepGoing = !(model.ItemValue.Value ?? "").Equals(model.OrigValue ?? "", StringComparison.OrdinalIgnoreCase);
            }

            if (keepGoing)
            {
                model.ValueChanged = true;
                model.StartTaskProgress?.Invoke(sender, model);
            }
        }

        void LogDebug(string msg)
        {
        }

        /// <summary>
        /// Forwards the sender and model to the model's ViewPhoto callback, which decides how the
        /// photo is shown.
        /// </summary>
        void OnViewPhoto(object sender, EventArgs e)
        {
            var btn = (View)sender;

            if (btn.BindingContext is JobTaskItemModel model)
            {
                // Display the Photo with Attribute Info ...
                model.ViewPhoto?.Invoke(sender, model);
            }
        }
    }
}
