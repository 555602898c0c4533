using AlviLin.Device.ViewModels;
using Prism.Navigation;
using Telerik.XamarinForms.Common.DataGrid.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AlviLin.Device.Foundation;
using AlviLin.DataDomain.Common.Models;

namespace AlviLin.Device.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPage
	{
		public MainPage ()
		{
			InitializeComponent ();
		}
        public MainPageViewModel ViewModel
        {
            get
            {
                // Direct cast; throws if the binding context is not a MainPageViewModel.
                return (MainPageViewModel)BindingContext;
            }
        }
        
        // Page exiting handler
        protected override void OnDisappearing()
        {
            // Runs on every disappearance of this page, not only app exit, so the exit timing
            // entry is logged each time the menu page is left.
            base.OnDisappearing();

            // Remove any lingering message listener
            ViewModel.ResetMessageCenterListener();

            // Log exit of App
            ViewModelBase.LogAppTiming(ActivityType.Exit);

            // Flush the timing entries to the Database
            ViewModel.FlushTimingEntries();
        }
    }
}
