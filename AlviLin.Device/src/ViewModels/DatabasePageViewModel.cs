/*
 * View model for the database explorer page. It forwards its injected navigation, authentication,
 * dialog, logging and notification services to ViewModelBase, sets the title and creates one
 * command.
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
    public class DatabasePageViewModel : ViewModelBase
    {
		#region Command Properties

		public ICommand OpenWebCommand { get; }

		#endregion

		public DatabasePageViewModel(
							INavigationService navigationService,
							IAuthenticationService authenticationService, 
							IPageDialogService pageDialogService,
							IAlviLinLoggingService logger,
							INotification notifier)
			:  base (
				navigationService, 
				authenticationService, 
				pageDialogService,
				logger,
				notifier)
        {
			SetTitle("Database Explorer");

			// Built once here; with no setter on the property, bindings keep this instance for the
			// view model's lifetime.
			OpenWebCommand = new Command(OpenWeb);
		}

		void OpenWeb()
		{

		}
	}
}
