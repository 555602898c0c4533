/*
 * A minimal page model that sets the page title and exposes OpenWebCommand, a command whose action
 * does nothing when executed.
 */
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.Logging;
using Prism.Navigation;
using Prism.Services;
using System.Windows.Input;
using Xamarin.Forms;

namespace AlviLin.Device.ViewModels
{
    public class SystemPageViewModel : ViewModelBase
    {
        public ICommand OpenWebCommand { get; }

        public SystemPageViewModel(INavigationService navigationService,
            IAuthenticationService authenticationService, 
            IPageDialogService pageDialogService,
            IAlviLinLoggingService logger,
            INotification notifier)
            : base(navigationService, authenticationService, pageDialogService, logger, notifier)
        {
            SetTitle("SettingsViewModel");

            OpenWebCommand = new Command(() =>
            {
            });
        }
    }
}
