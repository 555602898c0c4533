/*
 * View model for a help page that hands its five injected services to ViewModelBase, sets the page
 * title and creates one command for the view to bind.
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
    public class HelpPageViewModel : ViewModelBase
    {
		#region Command Properties

		public ICommand OpenWebCommand { get; }

		#endregion


		public HelpPageViewModel(
						INavigationService navigationService, 
						IAuthenticationService authenticationService,
						IPageDialogService pageDialogService,
						IAlviLinLoggingService logger,
						INotification notifier)
			:base(
				navigationService, 
				authenticationService, 
				pageDialogService,
				logger,
				notifier)
        {
            SetTitle("HelpViewModel");

            // Assigned only here, since OpenWebCommand is get-only.
            OpenWebCommand = new Command(OpenWeb);
        }

        private void OpenWeb()
        {
        }
    }
}
