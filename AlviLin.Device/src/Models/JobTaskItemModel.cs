/*
 * Presents one task item of a job as an editable, bindable field. The constructor seeds ItemValue
 * from the stored value, and Init copies the item's metadata and then normalizes the value
 * according to the control type's name. For a time picker, Init sets NotSet; for a date picker, it
 * sets DateValue; for a checkbox, it rewrites OrigValue to a canonical form. The JobStatus,
 * SelectedItem and SelectedUser setters all write into ItemValue and SelectedValue, so whichever
 * of them is set last decides the stored value. The handler fields and properties are placeholders
 * that the owner assigns and invokes.
 */
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.Device.Foundation;
using AlviLin.Device.Foundation.Validation;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AlviLin.Device.Foundation.Converters;

namespace AlviLin.Device.Models
{
    public class JobTaskItemModel : BindableBase
    {
        /// <summary>
        /// Placeholder image used by Photo when no picture exists. TaskNoteModel also uses it as
        /// its starting NewUrl.
        /// </summary>
        public static string DefaultPhoto = "ic_stat_ic_notification.png";

        private ValidatableObject<string> _itemValue;
        private int _sequence;
        private DateTime? _dateValue;
        private TimeSpan _timeValue;
        private string _dateDisplay;
        private WorkCycleStatus _jobStatus;
        private ValidValueListItem _selectedItem;
        private string _selectedValue;
        private string _newPhoto;
        private bool _isVisible;
        private UserModel _selectedUser;
        private bool _notSet;
        private bool _valueChanged;

        /// <summary>
        /// These are public delegate fields rather than events, so any holder can assign, replace
        /// or invoke them. Nothing in this class raises them.
        /// </summary>
        public EventHandler<JobTaskItemModel> ShowSignatureBox;
        public EventHandler<JobTaskItemModel> ShowBarcodeScanner;
        public EventHandler<JobTaskItemModel> ItemFocused;
        public EventHandler<JobTaskItemModel> ItemUnFocused;
        public EventHandler<JobTaskItemModel> ExecuteAllEvents;
        public EventHandler<JobTaskItemModel> StartTaskProgress;
        public EventHandler<JobTaskItemModel> ViewPhoto;

        public string FilePath { get; set; }
        public string CurrentUserId { get; set; }
        public string CurrentUserName { get; set; }

        public Guid Id { get; set; }

        public JobTaskItem TaskItem { get; set; }

        /// <summary>
        /// Holds the value that the field edits. It must be non-null before any of the selection
        /// setters or Photo run, because they dereference it.
        /// </summary>
        public ValidatableObject<string> ItemValue
        {
            get => _itemValue;
            set => SetProperty(ref _itemValue, value);
        }

        public string Label{ get; set; }

        public string Suffix { get; set; }

        public string OrigValue { get; set; }
           
        public ControlType DisplayedControlType { get; set; }

        public virtual int Sequence
        {
            get => _sequence;
            set => SetProperty(ref _sequence, value);
        }

        public DateTime? DateValue
        {
            get => _dateValue;
            set => SetProperty(ref _dateValue, value);
        }

        public TimeSpan TimeValue
        {
            get => _timeValue;
            set => SetProperty(ref _timeValue, value);
        }

        public string DateDisplay
        {
            get => _dateDisplay;
            set => SetProperty(ref _dateDisplay, value);
        }

        /// <summary>
        /// Read again on every access, so it always returns the current local time.
        /// </summary>
        public DateTime DefaultDate => DateTime.Now;

        public string TaskKey { get; set; }
        public string TaskName { get; set; }
        public string TaskItemKey { get; set; }
        public string ParentVVLOptionFilter { get; set; }

        public ICollection<ValidValueListItem> AllValidValueListItems { get; set; }

        public virtual ObservableCollection <ValidValueListItem> ValidValueListItems { get; set; }

        public virtual ObservableCollection<WorkCycleStatus> JobStatuses { get; set; }

        /// <summary>
        /// A non-null status stores its Id as a string in ItemValue and shows its Name. Setting
        /// null clears the selection but leaves ItemValue and SelectedValue as they were.
        /// </summary>
        public virtual WorkCycleStatus JobStatus
        {
            get => _jobStatus;
            set
            {
                SetProperty(ref _jobStatus, value);
                if (value != null)
                {
                    ItemValue.Value = value.Id.ToString();
                    SelectedValue = value.Name;
                }
            }
        }

        /// <summary>
        /// The list item's ItemValue serves as both the stored value and the shown text.
        /// </summary>
        public ValidValueListItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                if (value != null)
                {
                    ItemValue.Value = value.ItemValue;
                    SelectedValue = value.ItemValue;
                }
            }
        }

        public virtual string SelectedValue
        {
            get => _selectedValue;
            set => SetProperty(ref _selectedValue, value);
        }

        /// <summary>
        /// The getter prefers a newly set photo, then the stored value, then DefaultPhoto. The
        /// setter changes only the new photo, so setting null or an empty string falls back to the
        /// stored value.
        /// </summary>
        public virtual string Photo
        {
            get
            {
                if (!string.IsNullOrEmpty(_newPhoto))
                    return _newPhoto;
                if (!string.IsNullOrEmpty(ItemValue.Value))
                    return ItemValue.Value;

                return DefaultPhoto;
            }
            set => SetProperty(ref _newPhoto, value);
        }
        

        public virtual bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public ICollection<UserModel> UserLookup { get; set; }
        /// <summary>
        /// A non-null user stores the user's Id in ItemValue and shows the full name. Null leaves
        /// the previous value in place.
        /// </summary>
        public virtual UserModel SelectedUser
        {
            get => _selectedUser;
            set
            {
                SetProperty(ref _selectedUser, value);
                if (value != null)
                {
                    ItemValue.Value = value.Id;
                    SelectedValue = value.FullName;
                }
            }
        }

        /// <summary>
        /// For time pickers, true when no usable time is present. Init sets it.
        /// </summary>
        public virtual bool NotSet
        {
            get => _notSet;
            set => SetProperty(ref _notSet, value);
        }

        public virtual bool ValueChanged
        {
            get => _valueChanged;
            set => SetProperty(ref _valueChanged, value);
        }
        public EventHandler<JobTaskItemModel> ItemSelectedChanged { get; set; }
        public EventHandler<bool> HasBackButton { get; set; }
        public IAlviLinSettings Settings { get; set; }

        /// <summary>
        /// The model of a task item for the given user. ItemValue and the value lists exist before
        /// an object initializer runs, since the selection setters write into ItemValue. An item shows
        /// unless it is stored hidden, until a task rule shows or hides it.
        /// </summary>
        public JobTaskItemModel(JobTaskItem item, AlviLinUser user)
        {
            // A null item fails here. A null user only leaves the current user id and name null.
            ItemValue = new ValidatableObject<string> { Value = item.Value };
            ValidValueListItems = new ObservableCollection<ValidValueListItem>();
            JobStatuses = new ObservableCollection<WorkCycleStatus>();
            CurrentUserId = user?.Id;
            CurrentUserName = user?.UserName;
            IsVisible = !item.IsHidden;
            Init(item);
        }

        /// <summary>
        /// Copies the item's metadata. OrigValue keeps the value as it was loaded, before the
        /// control-specific steps below, apart from the checkbox case. Control type names are
        /// compared without regard to case, and an item without a control type skips all
        /// normalization.
        /// </summary>
        private void Init(JobTaskItem item)
        {
            TaskItem = item;
            Id = item.Id;
            ParentVVLOptionFilter = item.ParentVVLOptionFilter;
            Label = item.Label;
            Suffix = item.Suffix??string.Empty;
            TaskItemKey = item.TaskItemKey;
            Sequence = item.Sequence;
            OrigValue = item.Value;

            DisplayedControlType = item.DisplayedControlType;
            if (item.DisplayedControlType != null)
            {
                // NotSet starts true, and only a parsable value can clear it. The parsed time is
                // treated as UTC whatever its kind and then converted to local time. If the result
                // falls on local midnight, the item still counts as not set; for example, 22:00
                // with a local offset of +2 becomes 00:00, so NotSet stays true.
                if ("TIMEPICKER 12HR".Equals(item.DisplayedControlType.Name, StringComparison.OrdinalIgnoreCase)
                        || "TIMEPICKER 24HR".Equals(item.DisplayedControlType.Name, StringComparison.OrdinalIgnoreCase))
                {
                    NotSet = true;

                    if (!string.IsNullOrWhiteSpace(item.Value))
                    {
                        DateTime dt;

                        if (DateTime.TryParse(item.Value, out dt))
                        {
                            var date = TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(dt, DateTimeKind.Utc), TimeZoneInfo.Local);
                            NotSet = date.Hour == 0 && date.Minute == 0;
                        }
                    }
                }
                else if ("DATEPICKER".Equals(item.DisplayedControlType.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // An unconvertible date clears DateDisplay and also nulls the Value on the
                    // item that was passed in. OrigValue and ItemValue keep the original text
                    // because they were set earlier.
                    if (!string.IsNullOrEmpty(item.Value))
                    {
                        DateValue = DateValueConverter.ConvertToLocalDate(item.Value);
                        if (!DateValue.HasValue)
                        {
                            DateDisplay = null;
                            item.Value = null;
                        }
                        
                    }
                }
                else if ("CHECKBOX".Equals(item.DisplayedControlType.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // Normalizes OrigValue to "True" or "False". For example, "TRUE" gives "True",
                    // while null or any other text gives "False".
                    var val = (item.Value ?? "").Equals("true", StringComparison.OrdinalIgnoreCase);
                    OrigValue = $"{val}";
                }
            }
            
        }
    }
}
