/*
 * Loads and shows a tapped asset's attributes through the shared JobDetailsViewModel, which must
 * be this view's binding context. The tapped element's own binding context supplies the asset.
 */
using System;
using System.Collections.Generic;
using AlviLin.Device.ViewModels;
using AlviLin.Device.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AlviLin.DataDomain.Common.Models;


namespace AlviLin.Device.Views.JobDetail
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class JobAssetView : ContentView
	{
        /// <summary>
        /// A BindingContext of any other type makes this cast throw.
        /// </summary>
        public JobDetailsViewModel ViewModel => (JobDetailsViewModel)BindingContext;


        public JobAssetView ()
		{
			InitializeComponent ();
		}


        async void OnAssetNameClicked(object sender, EventArgs e)
        {
            // Taps on elements not bound to a JobAssetModel are ignored.
            JobAssetModel model = ((View)sender).BindingContext as JobAssetModel;
            if (model != null)
            {
                ViewModel.SelectedAsset = model;
                if (ViewModel.SelectedAsset.Attributes == null)
                {
                    ViewModel.SelectedAsset.Attributes = new List<AssetAttribute>();
                }
                else
                {
                    // Empties the existing list instead of replacing it, so the selected asset
                    // keeps the same list instance.
                    ViewModel.SelectedAsset.Attributes.Clear();
                }
                var attrList = await ViewModel.RefreshAssetAttributes(model.Id);
                foreach (AssetAttribute attr in attrList)
                {
                    ViewModel.SelectedAsset.Attributes.Add(attr);
                }
                // Set only after the reloaded attributes have been added.
                ViewModel.ShowAssetAttributes = true;
            }
        }        
    }
}
