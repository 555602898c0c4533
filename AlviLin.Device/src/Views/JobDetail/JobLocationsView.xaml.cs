/*
 * Code-behind for a Xamarin.Forms view compiled from XAML; the constructor builds its layout from
 * that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device.Views.JobDetail
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobLocationsView : ContentView
    {	
		public JobLocationsView()
		{
			InitializeComponent ();
		}

        protected override void OnBindingContextChanged()
        {
            // Adds nothing beyond the base handling, so binding-context changes behave as in a
            // plain ContentView.
            base.OnBindingContextChanged();
        }
    }
}
