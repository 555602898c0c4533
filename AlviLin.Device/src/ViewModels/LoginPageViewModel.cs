/*
 * Backs the login page: it binds the user name, password, portal and two image paths, and runs the
 * login, change-user and change-portal commands. On arrival from the main page with stored
 * credentials, a non-empty token and a connection, it hides the form and revalidates the token in
 * the background; otherwise Init loads the portal logo and user picture and the form is shown.
 * DoLogin authenticates online or, after a prompt, offline, stores the credentials in settings,
 * returns to the root page, reruns Init, and then starts or halts background sync. The settings
 * object is the shared state: the portal, image paths, credentials and sync stamps are read and
 * written there by the login, user and portal flows. IsBusy keeps DoLogin from running twice at
 * once.
 */
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.Logging;
using AlviLin.DataDomain.Common.Models.Identity;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.Generic;
using AlviLin.Device.Foundation;
using Xamarin.Forms;

namespace AlviLin.Device.ViewModels
{
    public class LoginPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Fallback user picture, used when no picture path is set or the stored file no longer
        /// exists.
        /// </summary>
        private const string ProfileDefault = "profile_generic.png";

        /// <summary>
        /// Fallback portal logo, used the same way for the portal image.
        /// </summary>
        private const string PortalDefault = "alvilin.png";

        private readonly IDeviceInfoService _deviceService;

        private readonly ISyncService _syncService;

        private readonly IFileDownloadService _fileDownloadService;
        private readonly IApiClientService _apiClientService;
        private readonly IAlviLinSettings _settings;
        private readonly IPlatformFilePath _platform;
        private readonly AFileService _fileService;

        private string _loggedInUserImageUrl = ProfileDefault;
        private string _portalImageUrl = PortalDefault;
        private string _userName;
        private string _password;
        private string _portal;

        /// <summary>
        /// Starts true. Once Portal is non-empty, the DisplayPortalEntry getter sets it to false,
        /// and no code in this class sets it back.
        /// </summary>
        private bool _displayPortalEntry = true;

        /// <summary>
        /// Backing field for ShowLoginForm. It is cleared while a stored token is being
        /// revalidated, so the form stays hidden until that check fails.
        /// </summary>
        private bool _toShowForm = true;
        public ICommand LoginCmd { get; set; }
        public ICommand ChangeUserCmd { get; set; }
        public ICommand ChangePortalCmd { get; set; }

        
        /// <summary>
        /// Null or blank input is replaced by ProfileDefault, so the bound image always has a file
        /// name. An equal value raises no change notification.
        /// </summary>
        public string LoggedInUserImageUrl
        {
            get
            {
                return _loggedInUserImageUrl;
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    value = ProfileDefault;

                if (_loggedInUserImageUrl != value)
                    SetProperty(ref _loggedInUserImageUrl, value);
            }
        }

        /// <summary>
        /// Null or blank input is replaced by PortalDefault, in the same way as
        /// LoggedInUserImageUrl.
        /// </summary>
        public string PortalImageUrl
        {
            get
            {
                return _portalImageUrl ?? PortalImageUrl;
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    value = PortalDefault;

                if (_portalImageUrl != value)
                    SetProperty(ref _portalImageUrl, value);
            }
        }

        /// <summary>
        /// Reading this property has a side effect: a non-empty Portal forces the backing field to
        /// false before it is returned.
        /// </summary>
        public bool DisplayPortalEntry
        {
            get
            {
                // if it not default then don't display
                if (!string.IsNullOrEmpty(Portal))
                {
                    _displayPortalEntry = false;
                }
                return _displayPortalEntry;
            }
            set
            {
                if (_displayPortalEntry != value)
                    SetProperty(ref _displayPortalEntry, value);
                
            }
        }

        private string _notification;
        /// <summary>
        /// A line of notice shown on the login form under the user's picture; empty shows nothing.
        /// </summary>
        public string Notification
        {
            get => _notification;
            set => SetProperty(ref _notification, value);
        }
        
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                if (_userName != value)
                    SetProperty(ref _userName, value);
            }
        }

        /// <summary>
        /// DoLogin copies this value into settings only after authorization succeeds.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (_password != value)
                    SetProperty(ref _password, value);
            }
        }

        /// <summary>
        /// A non-empty portal in settings takes precedence, and the field is returned only when
        /// settings has none. For example, settings "demo" with a null field returns "demo". The
        /// setter writes both places, so after any set they agree.
        /// </summary>
        public string Portal
        {
            get
            {
                if (!string.IsNullOrEmpty(_settings.Portal))
                    return _settings.Portal;
                else
                    return _portal;
            }
            set
            {
                if (_portal != value)
                {
                    SetProperty(ref _portal, value);
                    _settings.Portal = value;
                }
            }
        }

        public bool ShowLoginForm
        {
            get => _toShowForm;
            set => SetProperty(ref _toShowForm, value);
        }

        /// <summary>
        /// The three commands wrap async void handlers, so Command does not await them. Exceptions
        /// are handled inside DoLogin and DoChangePortal themselves.
        /// </summary>
        public LoginPageViewModel(IDeviceInfoService deviceService
                                        , ISyncService syncService
                                        , IApiClientService apiClientService
                                        , INavigationService navigationService
                                        , IAuthenticationService authenticationService
                                        , IPageDialogService pageDialogService
                                        , IFileDownloadService fileDownloadService
                                        , IAlviLinSettings settings
                                        , IPlatformFilePath platform
                                        , AFileService fileService
                                        , IAlviLinLoggingService logger
                                        , INotification notifier)
            : base(navigationService, authenticationService, pageDialogService, logger, notifier)
        {

            _deviceService = deviceService;
            _syncService = syncService;
            _fileDownloadService = fileDownloadService;
            _apiClientService = apiClientService;
            _settings = settings;
            _platform = platform;
            _fileService = fileService;

            SetTitle("Login");
            LoginCmd = new Xamarin.Forms.Command(DoLogin);
            ChangeUserCmd = new Xamarin.Forms.Command(DoChangeUser);
            ChangePortalCmd = new Xamarin.Forms.Command(DoChangePortal);

            ShowLoginForm = true;

        }

        /// <summary>
        /// IsBusy is set first. ChallengeToken's finally block or the Init branch clears it again.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            IsBusy = true;
            base.OnNavigatedTo(parameters); // must call base for Title and Message to work
            if (parameters != null)
            {
                // A missing "fromMain" key reads as false, so the page falls through to Init and
                // the visible form.
                var fromMain = parameters.GetValue<bool>("fromMain");
                // The token is revalidated only when all of the following hold: the page came from
                // the main page, the device is online, a user name and password are stored, and
                // the token is not an empty string.
                if (fromMain && _deviceService.IsOnline(false) && !string.IsNullOrWhiteSpace(_settings.UserName) && !string.IsNullOrWhiteSpace(_settings.Password) && AuthenticationService.Token != string.Empty)
                {
                    ShowLoginForm = false;
                    try
                    {

                        // try to validate the token and go back to homepage if it valid
                        ChallengeToken();
                    }
                    catch { } // exception is thrown for some reason 
                }
                else
                {
                    Init();
                    IsBusy = false;
                    ShowLoginForm = true;
                }
            }
            // Both branches end by refilling the fields from settings, so the form shows the last
            // stored credentials.
            UserName = _settings.UserName;
            Password = _settings.Password;
            // Sends the Login index under "SelectMenuIndex" so that subscribers can mark the
            // matching menu entry.
            MessagingCenter.Send<object, NavigationIndexes>(this, "SelectMenuIndex", NavigationIndexes.Login);

        }
        /// <summary>
        /// Two checks must both pass: the token challenge, then the stored credentials against the
        /// authentication service. On success the form stays hidden, background sync starts for the
        /// current user, and "SyncCompleted" is sent with the sync service as sender. Any failed
        /// check or exception shows the form again, and the finally block clears IsBusy on every
        /// path.
        /// </summary>
        private async void ChallengeToken()
        {
            try
            {
                if (await AuthenticationService.ChallengeToken(false))
                {
                    // validate name and password
                    if (AuthenticationService.VerifyCredentials(_settings.UserName, _settings.Password))
                    {
                        Logger.TrackEvent("Login Success", _settings.UserName);
                        LoggedInUserImageUrl = AuthenticationService.CurrentUser?.ImageUrl;

                        // kick off sync process
                        _syncService.StartBackgroundSyncProcess(AuthenticationService.CurrentUser);

                        // fire message to menu page..
                        MessagingCenter.Send(_syncService, "SyncCompleted");
                    }
                    else
                    {
                        Logger.TrackEvent("Login Failed", _settings.UserName);
                        ShowLoginForm = true;
                    }
                }
                else
                {
                    Logger.TrackEvent("Token Validation (Failed)", _settings.UserName);

                    ShowLoginForm = true;
                }
            }
            catch (Exception ex)
            {
                Logger.TrackError(ex, new Dictionary<string, string>()
                {
                    {"Method", "ChallengeToken" },
                    {"User", _settings.UserName }
                    ,{"Portal", Portal }
                });

                ShowLoginForm = true;
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Runs in two phases, the portal logo and then the user picture. Each phase first tries to
        /// refresh the image from the server. It then keeps the settings path only if that file
        /// exists; otherwise it falls back to the default and clears the setting.
        /// </summary>
        private async Task Init()
        {
            #region Initialize PORTAL image
            try
            {
                // incase of existing portal and null PortalImageUrl
                if (string.IsNullOrEmpty(_settings.Portal))
                {
                    // An empty portal becomes "demo", and its stored logo path is cleared so that
                    // the next step fetches the logo again.
                    _settings.Portal = "demo";
                    PortalImageUrl = PortalDefault;
                    _settings.PortalImageUrl = null;
                }

                if (!string.IsNullOrEmpty(_settings.Portal))
                {
                    var imageUrl = await _apiClientService.GetLogoUrl();
                    if (!string.IsNullOrEmpty(imageUrl))
                    {
                        var fileName = imageUrl.Split('/').Last();
                        if ((_settings.PortalImageUrl ?? "").EndsWith(fileName.Replace('\"', ' ')))
                        {
                            PortalImageUrl = _settings.PortalImageUrl;
                        }
                        else
                        {
                            // Download returns a local path. It is stored in settings so that the
                            // EndsWith check above can reuse it next time.
                            PortalImageUrl = _fileDownloadService.Download(imageUrl.Replace('\"', ' '), fileName.Replace('\"', ' '));
                            _settings.PortalImageUrl = PortalImageUrl;
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                // A failure is only logged, and the file-existence check below still decides the
                // final logo.
                Logger.Error(ex.Message ?? "");
            }
            // This check also covers paths set in the try block, so a download that produced no
            // file falls back to PortalDefault.
            if (_fileService.FileExists(_settings.PortalImageUrl))
                PortalImageUrl = _settings.PortalImageUrl;
            else
            {
                // here something went wrong with image, so reset with default needed
                PortalImageUrl = PortalDefault;
                _settings.PortalImageUrl = null;
            }

            await Task.Delay(200);
            #endregion


            #region Initialize IMAGE
            // update profile pic
            try
            {
                // once user completed login then update menu view model 
                if (AuthenticationService.CurrentUser != null)
                {
                    // The picture is refreshed only when a user is signed in. Otherwise the stored
                    // picture path is cleared and the check below falls back to ProfileDefault.
                    UserName = AuthenticationService.CurrentUser.UserName;

                    string imageUrl = AuthenticationService.CurrentUser.ImageUrl;
                    // Only values starting with "http" are downloaded. Any other value leaves the
                    // stored path to the file check below.
                    if (!string.IsNullOrEmpty(imageUrl) && imageUrl.StartsWith("http"))
                    {
                        string imageFileName = imageUrl.Split('/').Last();

                        // This uses the same reuse rule as the portal logo: the stored path must
                        // end with the URL's last segment.
                        if ((_settings.UserImageUrl ?? "").EndsWith(imageFileName.Replace('\"', ' ')))
                        {
                            LoggedInUserImageUrl = _settings.UserImageUrl;
                        }
                        else
                        {
                            LoggedInUserImageUrl = _fileDownloadService.Download(imageUrl.Replace('\"', ' '), imageFileName.Replace('\"', ' '));
                            _settings.UserImageUrl = LoggedInUserImageUrl;
                        }
                    }
                }
                else //reset if no user     
                    _settings.UserImageUrl = null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message??"");
            }

            // The picture is kept only if the stored path points to an existing file; otherwise
            // the default is used and the setting is cleared.
            if (_fileService.FileExists(_settings.UserImageUrl))
                LoggedInUserImageUrl = _settings.UserImageUrl;
            else
            {
                // here something went wrong with image, so reset with default needed
                LoggedInUserImageUrl = ProfileDefault;
                _settings.UserImageUrl = null;
            }


            await Task.Delay(100);

            // "UserChanged" is sent once both images have settled, so listeners read the final
            // paths.
            MessagingCenter.Send<object>(this, "UserChanged");
            #endregion

        }

        /// <summary>
        /// Three stamps are set to DateTime.MinValue in round-trip format,
        /// "0001-01-01T00:00:00.0000000", and the rest are set to null. In both cases the stored
        /// stamp is the earliest possible or absent.
        /// </summary>
        private void ResetJobsSyncDates()
        {
            // Clear jobs cache being so this should reset data and go through complete
            _settings.LastWorkflowSync = DateTime.MinValue.ToString("o");
            _settings.LastWorkflowItemSync = DateTime.MinValue.ToString("o");
            _settings.LastJobItemSync = null;
            _settings.LastJobTaskItemSync = DateTime.MinValue.ToString("o");
            _settings.LastJobAssetSync = null;
            _settings.LastJobSync = null;
            _settings.LastLocationSync = null;
            _settings.LastContactSync = null;
            _settings.LastAttributeSync = null;
            _settings.LastJobNoteSync = null;
            _settings.LastJobAssetAttributeSync = null;
        }

        /// <summary>
        /// Only two moves act: Production from the "demo" portal, and Staging from any other
        /// portal. Any other answer, including picking the side already in use, falls through with
        /// no change.
        /// </summary>
        private async void DoChangePortal()
        {
            string[] actionButtons = new string[] { "Production", "Staging" };

            try
            {
                var actionSheetMessageResult = await PageDialogService.DisplayActionSheetAsync("Change Portal", null, "Cancel", actionButtons);

                // "Cancel" returns before the sync-running check, so cancelling never shows the
                // toast.
                if (actionSheetMessageResult == "Cancel") 
                    return; //nothing to do     

                // The portal cannot change while background sync reports that it is running.
                if (_syncService.GetRunStatus())
                {
                    Notifier.ToastMessage("You are not allowed to change portal when background sync is running.");
                    return;
                }
                // from demo to NOT
                else if (actionSheetMessageResult == "Production" && _settings.Portal == "demo")
                {
                    // Activity logs are deleted before the database reset. ResetEnvironment runs
                    // only when ResetDatabase reports true; otherwise settings keep the old
                    // portal.
                    if (await ConfirmChangePortal())
                    {
                        IsBusy = true;
                        // This will DELETE incompelete/unsynced LOGS too (not just deleting ACTIVITIES)
                        await _syncService.DeleteAllActivityLogs(false);
                        if (await AuthenticationService.ResetDatabase())
                            ResetEnvironment("wells"); // For demo to PROD it's intended to use the beta namespace

                        IsBusy = false;

                        // The debug line is written only when trace is enabled, while the tracked
                        // event below is recorded after every confirmed switch.
                        if (_settings.EnableTrace)
                            Logger.Debug("Change Portal " + _settings.Portal + "." + _settings.Environment + " by " + AuthenticationService.CurrentUser?.UserName);

                        Logger.TrackEvent("Change Portal " + _settings.Portal + "." + _settings.Environment, AuthenticationService.CurrentUser?.UserName);
                    }
                }
                // from not demo to demo
                else if (actionSheetMessageResult == "Staging" && _settings.Portal != "demo")
                {
                    // This mirrors the Production branch, with "demo" as the target portal.
                    if (await ConfirmChangePortal())
                    {
                        IsBusy = true;
                        // This will DELETE incompelete/unsynced LOGS too (not just deleting ACTIVITIES)
                        await _syncService.DeleteAllActivityLogs(false);
                        if (await AuthenticationService.ResetDatabase())
                            ResetEnvironment("demo");

                        IsBusy = false;
                        if (_settings.EnableTrace)
                            Logger.Debug("Change Portal " + _settings.Portal + "." + _settings.Environment + " by " + AuthenticationService.CurrentUser?.UserName);

                        Logger.TrackEvent("Change Portal " + _settings.Portal + "." + _settings.Environment, AuthenticationService.CurrentUser?.UserName);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Change Portal Failed : {ex}");
            }
        }


        /// <summary>
        /// Settings are cleared first (sync stamps, token, password) and the new portal is stored.
        /// The portal is then pushed into the authentication service and the bound Portal, whose
        /// setter writes settings again. Both images are reset and the user is logged out. Both
        /// HTTP clients are rebuilt after the portal is stored, so that Init's logo request below
        /// goes to the new portal.
        /// </summary>
        private async void ResetEnvironment(string portal)
        {
            _syncService.StartBackgroundSyncProcess();
            ResetJobsSyncDates();   
            _settings.AuthToken = string.Empty;
            _settings.Portal = portal;
            _settings.Password = ""; // clear out password, this will allow user to update  

            AuthenticationService.Portal = _settings.Portal;
            Portal = _settings.Portal;
            PortalImageUrl = PortalDefault;
            LoggedInUserImageUrl = ProfileDefault;
            AuthenticationService.Logout();

            // RESTART HTTP client
            _apiClientService.ResetHttpClient();
            _syncService.ResetHttpClient();


            // refresh logo
            await Init();

            // Sends false under "ShowUpdateMessage" once the logo has been reloaded.
            MessagingCenter.Send<object, bool>(this, "ShowUpdateMessage", false);
            await Task.Delay(50);
        }

        /// <summary>
        /// Returns true only when "Yes" is pressed.
        /// </summary>
        private async Task<bool> ConfirmChangePortal()
        {
            return (await PageDialogService.DisplayAlertAsync("Warning", "Switching portal discards all your offline changes. Continue Anyway?", "Yes", "Cancel"));
        }

        /// <summary>
        /// This is blocked while background sync runs. After confirmation it clears the sync
        /// stamps, logs out, and empties the bound fields and the stored picture path. The user
        /// name and password kept in settings are not touched here.
        /// </summary>
        public async void DoChangeUser()
        {

            if (_syncService.GetRunStatus())
            {
                Notifier.ToastMessage("You are not allowed to change user when background sync is running.");
                return;
            }

            if (await PageDialogService.DisplayAlertAsync("Warning", "Are you sure you want to LOGOUT current user?", "Yes", "Cancel"))
            {
                if (AuthenticationService.CurrentUser != null)
                {
                    Logger.TrackEvent("Change User", AuthenticationService.CurrentUser.UserName);
                }

                ResetJobsSyncDates();

                _syncService.StartBackgroundSyncProcess();
                AuthenticationService.Logout();

                LoggedInUserImageUrl = ProfileDefault;
                UserName = string.Empty;
                Password = string.Empty;
                // clean image
                _settings.UserImageUrl = null;

                // "UserChanged" tells listeners that the picture and name are now back to their
                // defaults.
                MessagingCenter.Send<object>(this, "UserChanged");


            }

        }

        /// <summary>
        /// Tries online authentication first, then falls back to offline verification only after
        /// the user agrees. Success stores the credentials, navigates to the root, reloads the
        /// images and starts or halts sync. Every failure path calls the parameterless
        /// StartBackgroundSyncProcess.
        /// </summary>
        private async void DoLogin()
        {
            try
            {
                // IsBusy is also set while OnNavigatedTo is revalidating a token, so a tap during
                // that check only shows this alert.
                if (IsBusy)
                {
                    // we ALREADY checked canLogin ..
                    await PageDialogService.DisplayAlertAsync("AlviLin", "Authentication is in progress..", "OK");
                    return;
                }

                IsBusy = true;
                await Task.Delay(20);

                bool authorized = false;
                // WorkOffline is reset so that an earlier offline choice does not carry into this
                // attempt.
                _settings.WorkOffline = false; // reset this so if changing user it 

                // is there an internet connection
                if (_deviceService.IsOnline(_settings.RequireFastMobileConnection))
                {
                    try
                    {
                        Message = "";
                        // LOG USER ONLINE
                        authorized = await AuthenticationService.OnlineAuthentication(Portal, UserName, Password);
                        // Server acceptance is only provisional: users are synced first, then
                        // VerifyCredentials gives the final answer.
                        if (authorized)
                        {
                            authorized = false; // move on to verify credentials

                            // SYNC USERS will update current user with UserImageUrl correctly
                            await _syncService.SyncUsersAsync();

                            // VERIFY credentials
                            authorized = AuthenticationService.VerifyCredentials(UserName, Password);
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.TrackError(ex, new Dictionary<string, string>()
                        {
                            {"Method", "OnlineAuthentication" },
                            {"User", UserName }
                            ,{"Portal", Portal }
                        });
                        // Only exception text containing "404 (Not Found)" or "REQUEST_TIMEOUT"
                        // offers offline mode. Any other error leaves authorized false.
                        if (($"{ex}").Contains("404 (Not Found)") || ($"{ex}").Contains("REQUEST_TIMEOUT"))
                        {
                            if (await PageDialogService.DisplayAlertAsync("CONFIRMATION", "Unable to reach server. Continue in OFFLINE mode?", "Yes", "No"))
                            {
                                _settings.WorkOffline = true;
                                authorized = AuthenticationService.VerifyCredentials(UserName, Password);
                            }
                        }
                    }
                }
                else if (await PageDialogService.DisplayAlertAsync("CONFIRMATION", "You are not connected to Internet. Continue in OFFLINE mode?", "Yes", "No"))
                {
                    _settings.WorkOffline = true;
                    authorized = AuthenticationService.VerifyCredentials(UserName, Password);
                }

                // Credentials are cached only on success, so a failed attempt keeps the previously
                // stored pair.
                if (authorized)
                {

                    // cache off user and password
                    _settings.UserName = UserName;
                    _settings.Password = Password;

                    Logger.TrackEvent("Login Success", UserName);


                    #region Logged in and authorized = true
                    // The app returns to the root page before Init refreshes the images and sends
                    // "UserChanged".
                    await GoBackToRootPage(false);
                  
                    await Init();

                    // Online logins start sync for the signed-in user and send "LoginSuccess" with
                    // that user. Offline logins use the parameterless StartBackgroundSyncProcess
                    // call, then switch the sync service to offline work.
                    if (!_settings.WorkOffline)
                    {
                        // START BACKGROUND SYNC process
                        _syncService.StartBackgroundSyncProcess(AuthenticationService.CurrentUser);

                        // fire message to menu page..
                        MessagingCenter.Send<ViewModelBase, AlviLinUser>(this, "LoginSuccess", AuthenticationService.CurrentUser);
                    }
                    else
                    {
                        // this will kill up the background sync service
                        _syncService.StartBackgroundSyncProcess();
                        _syncService.WorkOffline();
                    }
                    #endregion
                }
                else
                {
                    // Message holds the failure text, and Logger.Debug below writes it. After an
                    // online attempt it is otherwise the empty string set earlier.
                    Message = "Login failed (for User : " + UserName + ")";
                    Logger.TrackEvent("Login  Failed", UserName);
                    _syncService.StartBackgroundSyncProcess();

                }
                Logger.Debug(Message);
            }
            catch (Exception ex)
            {
                Logger.TrackError(ex, new Dictionary<string, string>()
                    {
                        {"Method", "DoLogin" },
                        {"User", UserName }
                        ,{"Portal", Portal }
                    });
                _syncService.StartBackgroundSyncProcess();

            }
            finally
            {
                // IsBusy is cleared on every path, including early alerts and exceptions, so the
                // next tap can run.
                IsBusy = false;
            }
        }
    }
}
