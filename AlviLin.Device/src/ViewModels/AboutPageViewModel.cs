/*
 * View model for an about page that passes its five injected services to ViewModelBase, sets the
 * page title and creates a command. It also exposes two bindable properties, Visible and Result,
 * whose setters go through the inherited SetProperty.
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
    public class AboutPageViewModel : ViewModelBase
    {
		#region Command Properties

		public ICommand OpenWebCommand { get; }

		#endregion

		/// <summary>
		/// Starts true, so bound content shows until something sets it false.
		/// </summary>
		bool _visible = true;

		public bool Visible
        {
            get { return _visible; }
            set { SetProperty(ref _visible, value); }
        }

		/// <summary>
		/// Starts empty rather than null, so a binding reads an empty string before any assignment.
		/// </summary>
		string _result = "";

		public string Result
		{
			get { return _result; }
			set { SetProperty(ref _result, value); }
		}

		public AboutPageViewModel(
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
			SetTitle("About ... AlviLin");

			// Created once in the constructor; the property has no setter, so every binding sees
			// this one instance.
			OpenWebCommand = new Command(OpenWeb);
		}

		void OpenWeb()
		{

		}
	}
}
