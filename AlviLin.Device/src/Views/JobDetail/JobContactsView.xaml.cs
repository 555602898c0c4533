/*
 * Xamarin.Forms view whose layout is loaded from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device.Views.JobDetail
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class JobContactsView : ContentView
	{
		public JobContactsView()
		{
			// Creates the XAML-declared elements, so nothing may use them before this call.
			InitializeComponent();
		}  

		protected override void OnBindingContextChanged()
		{
			// The override only defers to the base class, so binding behaves as in ContentView.
			base.OnBindingContextChanged();
		}
	}
}
