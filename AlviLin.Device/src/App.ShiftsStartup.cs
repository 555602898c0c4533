/*
 * Starts the Prism app by loading its XAML, starting update polling, then opening the login view
 * inside a navigation page.
 */
using AlviLin.Device.ViewModels;
using AlviLin.Device.Views;
using AlviLin.Device.Views.Shifts;
using Prism.Unity;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class App : PrismApplication
   {
      protected override async Task OnInitializedAsync()
      {
         InitializeComponent();
         ViewModelLocatorPro.UpdateManager.StartPolling();
         // The segmented URI wraps LoginView in a NavigationPage, so later pages can be pushed
         // onto its stack.
         await NavigationService.NavigateAsync("NavigationPage/LoginView");
      }
   }
}
