/*
 * Code-behind that drives a barcode scanner control: one handler starts scanning, the other copies
 * the scanner's current result into the bound view model, then stops it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AlviLin.Device.ViewModels;
using AlviLin.Device.Foundation.Controls;

namespace AlviLin.Device.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The cast throws if BindingContext holds another type, so both handlers need that view
        /// model set.
        /// </summary>
        public AboutPageViewModel ViewModel => (AboutPageViewModel)BindingContext;

        private void OnStart(object sender, EventArgs e)
        {
            BarcodeScanner.StartScanner?.Invoke();
        }

        private void OnApply(object sender, EventArgs e)
        {
            ViewModel.Result = BarcodeScanner.Result;
            BarcodeScanner.StopScanner?.Invoke();
        }
    }
}
