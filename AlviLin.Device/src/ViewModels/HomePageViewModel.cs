/*
 * Runs a sign-in check each time its page is shown: OnNavigatedTo calls Synchronize, which may
 * switch from offline to online mode by logging in with stored settings. It then reports the
 * outcome through MessagingCenter, sending "LoginSuccess" with the current user or "LoginFailed".
 */
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.Logging;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using System;
using AlviLin.DataDomain.Common.Models.Identity;

namespace AlviLin.Device.ViewModels
{
    public class HomePageViewModel : ViewModelBase
    {
        protected readonly IDeviceInfoService DeviceService;
        protected readonly ISyncService SyncService;
        protected readonly IAlviLinSettings Settings;

		public HomePageViewModel(
							INavigationService navigationService, 
							IAuthenticationService authenticationService,
							IAlviLinSettings settings,
							IPageDialogService pageDialogService,
							IAlviLinLoggingService logger,
							IDeviceInfoService deviceService,
							ISyncService syncService,
							INotification notifier)
			:base(
				navigationService, 
				authenticationService, 
				pageDialogService,
				logger,
				notifier)
        {
            SetTitle("Synchronization Page");

            DeviceService = deviceService;
            SyncService = syncService;
            Settings = settings;
		}

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Synchronize is async void, so navigation does not wait for it.
            Synchronize();
        }

        async void Synchronize()
        {
            try
            {
                // Login is only tried when the device is online and settings say offline; with
                // WorkOffline false, control goes straight to the check below.
                if (DeviceService != null && DeviceService.IsOnline(false) && Settings.WorkOffline)
                {
                    if (await AuthenticationService.OnlineAuthentication(Settings.Portal, Settings.UserName, Settings.Password))
                    {
                        // WorkOffline is cleared only after a successful login, so the check below
                        // then reports success.
                        SyncService.CurrentUser = AuthenticationService.CurrentUser;
                        Settings.WorkOffline = false;
                        Notifier.ToastMessage("You are now working in ONLINE mode.");
                    }
                }

                // Staying offline or having no current user sends "LoginFailed".
                if (AuthenticationService?.CurrentUser != null && !Settings.WorkOffline)
				{
						MessagingCenter.Send<ViewModelBase, AlviLinUser>(this, "LoginSuccess", AuthenticationService.CurrentUser);
				}
                else
				{
					MessagingCenter.Send<object>(this, "LoginFailed");
				}
            }
            catch
            {
				// Exceptions are reported as a failed login instead of leaving the async void
				// method.
				MessagingCenter.Send<object>(this, "LoginFailed");
			}
        }
    }
}
