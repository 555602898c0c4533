/*
 * Backs the map page: it sets the page title through the shared base class and exposes
 * OpenWebCommand for the page to bind to.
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
    public class MapPageViewModel : ViewModelBase
    {
        public ICommand OpenWebCommand { get; }

        public MapPageViewModel(INavigationService navigationService, IAuthenticationService authenticationService,
            IPageDialogService pageDialogService, IAlviLinLoggingService logger, INotification notifier)
           : base(navigationService, authenticationService, pageDialogService, logger, notifier)
        {
            SetTitle("Map Page");

            // The command's action takes no parameter, and it has no CanExecute check.
            OpenWebCommand = new Command(() =>
                {
                });
        }
    }
}
