/*
 * Extends a job with its locations, assets, contacts, attributes and task items. Each collection
 * starts empty, so callers can add to it without a null check. The observable collections notify
 * bound lists of adds and removes. The two commands hold the close and attachment toggle actions
 * that the owner assigns.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using AlviLin.DataDomain.Common.Models.JobModels;

namespace AlviLin.Device.Models
{
    public class JobDetailModel : JobModel
    {
        public ICollection<JobLocation> JobLocations { get; set; } = new List<JobLocation>();
        public ObservableCollection<JobAssetModel> JobAssets { get; set; } = new ObservableCollection<JobAssetModel>();

        public ICollection<JobContact> JobContacts { get; set; } = new List<JobContact>();
        public ObservableCollection<JobAttribute> JobAttributes { get; set; } = new ObservableCollection<JobAttribute>();
        public ObservableCollection<JobTaskModel> JobItems { get; set; } = new ObservableCollection<JobTaskModel>();

        public ICommand CloseCommand { get; set; }
        public ICommand ShowHideAttachmentCommand { get; set; }
    }
}
