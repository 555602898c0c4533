/*
 * View model for one entry in a job's task list, built from a JobItem that is either a JobTask or
 * a JobTaskSet. The constructor copies the item's identity and display fields once, while some
 * later properties still read or write the wrapped item directly. State, Sequence, visibility,
 * selection and note count raise change notifications. State and NotesCount also notify the
 * colours and the attachment flag derived from them. JobStatusId and JobAssigneeId are written by
 * TaskRuleService's change-status and change-assignee actions while the task is worked on.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models.Spatial;
using Prism.Mvvm;
using Xamarin.Forms;

namespace AlviLin.Device.Models
{
    /// <summary>
    /// Bindable wrapper for one job item (a task or a task set) in the job's task list. It carries
    /// the task's state and the job status and assignee chosen while the task is worked on.
    /// </summary>
    public class JobTaskModel : BindableBase
    {
        private TaskState _state;
        private int _sequence;
        private bool _visible = true;
        private bool _isSelected;
        private int _notesCount;

        public JobTaskModel(JobItem item)
        {
            Task = item;
            // Id is the item's id formatted as text; JobId stays null when the item has no job id.
            Id = $"{item.Id}";
            JobId = item.JobId?.ToString();
            Name = item.Name;
            Title = item.Name;
            TaskKey = item.TaskKey;
            // The foreign key takes priority; the navigation's id is used only when the key is
            // null.
            WorkflowItemId = item.WorkflowItem_Id ?? item.WorkflowItem?.Id;
            IsAdHoc = item.IsAdHoc;
            GPS = item.GPS;
            _sequence = item.Sequence;
            // Only a JobTask carries a state, so a task set starts as NONE.
            _state = item is JobTask task ? task.State : TaskState.NONE;
            // Deleted notes are not counted, and a null Notes collection gives 0.
            _notesCount = item.Notes?.Count(a => !a.IsDeleted) ?? 0;
        }

        public JobItem Task { get; set; }
        public string Id { get; set; }
        public string JobId { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string TaskKey { get; set; }
        public long? WorkflowItemId { get; set; }
        public bool IsAdHoc { get; set; }
        public GeoPoint GPS { get; set; }
        /// <summary>
        /// Unlike the fields copied in the constructor, these read the wrapped item on every
        /// access, so they follow later changes to it.
        /// </summary>
        public AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem WorkflowItem => Task.WorkflowItem;
        public System.Guid? AssetId => Task.AssetId;
        public System.Guid? JobTaskSetId => (Task as JobTask)?.JobTaskSetId;
        public string ModifiedBy
        {
            // ModifiedBy has no field of its own; it reads and writes straight through to the
            // wrapped item.
            get => Task.ModifiedBy;
            set => Task.ModifiedBy = value;
        }

        public bool IsTaskSet => Task is JobTaskSet;
        public bool IsTask => !IsTaskSet;
        /// <summary>
        /// True only for a task that belongs to a task set; a task set itself and a standalone task
        /// both give false.
        /// </summary>
        public bool FromTaskSet => (Task as JobTask)?.JobTaskSetId != null;

        public TaskState State
        {
            get => _state;
            set
            {
                // SetProperty returns false for an equal value, so the derived colours are
                // notified only on a real change.
                if (SetProperty(ref _state, value))
                {
                    RaisePropertyChanged(nameof(StateColor));
                    RaisePropertyChanged(nameof(StateBorderColor));
                }
            }
        }

        /// <summary>
        /// Green when complete, amber with a warning, red with an error, blue in progress, else white.
        /// </summary>
        public Color StateColor
        {
            get
            {
                switch (State)
                {
                    case TaskState.TaskCompleted:
                    case TaskState.Passed:
                        return Color.FromHex("#4caf50");
                    case TaskState.TaskWarning:
                        return Color.FromHex("#f4af03");
                    case TaskState.TaskError:
                    case TaskState.Failed:
                        return Color.FromHex("#e53935");
                    case TaskState.INPROGRESS:
                    case TaskState.Draft:
                        return Color.FromHex("#2196f3");
                    default:
                        return Color.White;
                }
            }
        }

        /// <summary>
        /// NONE and NOTSTARTED tasks get a grey border around their white fill; every other state
        /// uses its fill colour for the border.
        /// </summary>
        public Color StateBorderColor => State == TaskState.NONE || State == TaskState.NOTSTARTED ? Color.Gray : StateColor;

        public int Sequence
        {
            get => _sequence;
            set => SetProperty(ref _sequence, value);
        }

        public bool Visible
        {
            get => _visible;
            set => SetProperty(ref _visible, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public int NotesCount
        {
            get => _notesCount;
            set
            {
                // HasAttachments is derived from NotesCount, so it is notified only when the count
                // actually changes.
                if (SetProperty(ref _notesCount, value))
                    RaisePropertyChanged(nameof(HasAttachments));
            }
        }

        public bool HasAttachments => NotesCount > 0;

        /// <summary>
        /// These collections are get-only, so callers fill them in place instead of replacing them.
        /// </summary>
        public ObservableCollection<WorkCycleStatus> AllowedStatuses { get; } = new ObservableCollection<WorkCycleStatus>();
        public ICollection<JobAttribute> UpdatedJobAttributes { get; } = new List<JobAttribute>();
        public ICollection<AssetAttribute> UpdatedAssetAttributes { get; } = new List<AssetAttribute>();

        public string JobAssigneeId { get; set; }
        /// <summary>
        /// Held as text; the change-status rule action writes the status id formatted as a string.
        /// </summary>
        public string JobStatusId { get; set; }
        public string JobStatusName { get; set; }
        public string JobStatusColor { get; set; }

        public ICommand ViewTaskItemsCommand { get; set; }
    }
}
