using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AlviLin.Device.ViewModels;
using Xamarin.Essentials;

namespace AlviLin.Device.Views
{
    /// <summary>
    /// Login page to the Application
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginPage"/> class.
        /// </summary>
        public LoginPage()
        {
            // Builds the XAML; its Prism AutowireViewModel setting assigns the BindingContext, so
            // ViewModel returns null until this call has run.
            InitializeComponent();
        }

        /// <summary>
        /// The ViewModel associated with this View
        /// </summary>
        public LoginPageViewModel ViewModel => (LoginPageViewModel)this.BindingContext;
    }
}
