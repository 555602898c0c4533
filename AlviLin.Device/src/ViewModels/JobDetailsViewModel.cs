/*
 * Backs a job details view by holding the job, tab, asset and selection state for bindings.
 * Picking a contact or location starts an async flow that prompts through the parent page's dialog
 * service and then opens the phone dialer or the map app. The data store, dialog service and
 * logger all come from the JobDetailPageViewModel given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.Device.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;
using Telerik.XamarinForms.Primitives;

namespace AlviLin.Device.ViewModels
{
    public class JobDetailsViewModel : BindableBase
    {
        private JobDetailModel _jobModel = new JobDetailModel();

        public JobDetailModel JobModel
        {
            get { return _jobModel; }
            set { SetProperty(ref _jobModel, value); }
        }

		private bool _isDisplayJob = true;

		public virtual bool IsDisplayJob
		{
			get { return _isDisplayJob; }
			set { SetProperty(ref _isDisplayJob, value); }
		}

		private JobContact _selectedContact;

        public JobContact SelectedContact
        {
            get { return _selectedContact; }
            set
            {
                // A non-null value starts the call flow. A null value is only stored, so when
                // StartACall clears the selection through this setter it does not start another
                // flow.
                if(value != null)
                {
                    SetProperty(ref _selectedContact, value);
                    // StartACall is async void, so the setter returns before the action sheet is
                    // answered.
                    StartACall();
                }
                else
                {
                    SetProperty(ref _selectedContact, null);
                }
            }
        }
		
        private JobLocation _selectedLocation;

        public JobLocation SelectedLocation
        {
            get { return _selectedLocation; }
            set
            {
                // The same pattern as SelectedContact: a non-null value opens the map prompt, and
                // null only clears the field.
                if(value != null)
                {
                    SetProperty(ref _selectedLocation, value);
                    OpenMap();
                }
                else
                {
                    SetProperty(ref _selectedLocation, null);
                }
            }
        }

		private TabViewItem _selectedTab;

		public TabViewItem SelectedTab
		{
			get { return _selectedTab; }
			set { SetProperty(ref _selectedTab, value); }
		}

		private JobAssetModel _selectedAsset;

		public JobAssetModel SelectedAsset
		{
			get { return _selectedAsset; }
			set { SetProperty(ref _selectedAsset, value); }
		}

		private bool _showAssetAttributes;

		public virtual bool ShowAssetAttributes
		{
			get { return _showAssetAttributes; }
			set { SetProperty(ref _showAssetAttributes, value); }
		}
		
		protected readonly JobDetailPageViewModel JobDetailPage;
		
        public JobDetailsViewModel(JobDetailPageViewModel jobDetailPage)
        {
	        JobDetailPage = jobDetailPage;
        }

        ~JobDetailsViewModel()
        {
            
        }

        /// <summary>
        /// Looks the asset up in the page's data store and returns its Attributes. When no asset
        /// matches the id, it returns a new empty list rather than null.
        /// </summary>
        public async Task<ICollection<AssetAttribute>> RefreshAssetAttributes(Guid assetId)
        {
            var found = await JobDetailPage.JobDataStore.GetJobAssetById(assetId);
            if(found != null)
            {
                return found.Attributes;
            }

            return new List<AssetAttribute>();
        }

        private async void StartACall()
        {
            if(SelectedContact != null)
            {
                // Each label is added only for a non-empty number. The labels must match the
                // switch cases below, or a chosen option will do nothing.
                ICollection<string> options = new List<string>();
                if (!string.IsNullOrEmpty(SelectedContact.MobileNumber))
                    options.Add("Mobile");

                if (!string.IsNullOrEmpty(SelectedContact.PhoneNumber))
                    options.Add("Landline");

                // A contact with neither number returns here without a prompt, and SelectedContact
                // keeps its value.
                if(options.Count == 0)
                    return;

                var result = await JobDetailPage.PageDialogService.DisplayActionSheetAsync("Make A Call?", "Cancel", default, options.ToArray());
                if(result != "Cancel")
                {
                    // A result that matches neither label, such as a dismissed sheet, falls
                    // through the switch without calling.
                    switch(result)
                    {
                        case "Mobile":
                            Call(SelectedContact.MobileNumber.Trim());
                            break;
                        case "Landline":
                            Call(SelectedContact.PhoneNumber.Trim());
                            break;
                    }
                }
                // Clears the selection after Cancel, a call or any other result.
                SelectedContact = null;
            }
        }
        
        private async void Call(string number)
        {
            try
            {
                // The bool that TryOpenAsync returns is ignored. Only an exception leads to the
                // log entry and the alert.
                await Launcher.TryOpenAsync($"tel:{number}");
            }
            catch (Exception ex)
            {
                JobDetailPage.Logger.Error($"Call Failed : {ex}");

                await
                    JobDetailPage.PageDialogService.DisplayAlertAsync("Error",
                        "Call Failed. Please check if your device support phone call.", "OK");
            }
        }

        private async void OpenMap()
        {
            try
            {
                // Both coordinates must be present. Otherwise no prompt is shown, but the finally
                // block still clears the selection.
                if (SelectedLocation.GPS?.Latitude != null && SelectedLocation.GPS?.Longitude != null)
                {
                    var confirm = await JobDetailPage.PageDialogService.DisplayAlertAsync(default, "Do you want to open selected location?", "Yes", "No");
                    if (confirm)
                    {
                        var location = new Location(SelectedLocation.GPS.Latitude.Value, SelectedLocation.GPS.Longitude.Value);
                        var options = new MapLaunchOptions { Name = SelectedLocation.LocationDescription };

                        await Map.OpenAsync(location, options);
                    }
                }
            }
            catch (Exception ex)
            {
                JobDetailPage.Logger.Error($"Open Location Failed : {ex}");
                await JobDetailPage.PageDialogService.DisplayAlertAsync("Error",
                    $"Unable to open selected location: {ex.Message}", "OK");
            }
            finally
            {
                // Runs after success, a declined prompt, missing coordinates or an error. Its
                // setter stores null without calling OpenMap again.
                SelectedLocation = null;
            }

        }
    }
}
