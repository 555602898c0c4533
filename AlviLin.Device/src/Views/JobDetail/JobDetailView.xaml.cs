/*
 * Code-behind for a job detail view whose event handler hides the asset attribute grid by clearing
 * a flag on the bound view model.
 */
using Telerik.XamarinForms.DataControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AlviLin.Device.ViewModels;
using System;

namespace AlviLin.Device.Views.JobDetail
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobDetailView : ContentView
    {
        /// <summary>
        /// The cast requires BindingContext to be a JobDetailsViewModel, otherwise it throws
        /// InvalidCastException. If BindingContext is null, this returns null.
        /// </summary>
        public JobDetailsViewModel ViewModel => (JobDetailsViewModel)BindingContext;

        public JobDetailView()
        {
            InitializeComponent();
        }

        private void CloseAttribGrid(object sender, EventArgs e)
		{
			ViewModel.ShowAssetAttributes = false;
		}
	}
}
