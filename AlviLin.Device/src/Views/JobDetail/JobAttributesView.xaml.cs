/*
 * Compiled-XAML content view that, when an Editor loses focus, replaces whatever text it holds
 * with that Editor's own placeholder string.
 */
namespace AlviLin.Device.Views.JobDetail
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobAttributesView : ContentView
	{
		public JobAttributesView()
		{
            InitializeComponent();
        }

        private void AttributeUnfocused(object sender, FocusEventArgs e)
        {
            // Senders that are not Editors are ignored.
            if (sender is Editor editor)
            {
                editor.Text = editor.Placeholder;
            }
        }
	}
}
