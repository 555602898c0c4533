/*
 * Bindable view of a job for lists and map markers. Each editable property stores its value
 * through SetProperty, which raises a change notification only for that property. The display
 * strings are computed on every read and raise no notification of their own, so a view bound to
 * TargetDateDisplay or ScheduleDisplay does not refresh when the underlying date changes. Job
 * keeps the domain object that the values came from.
 */
using AlviLin.DataDomain.Common.Models.JobModels;
using Prism.Mvvm;
using System;

namespace AlviLin.Device.Models
{
    public class JobModel : BindableBase
    {
        public string Id { get; set; }

        /// <summary>
        /// Starting colour for a job's map marker until a caller sets another one.
        /// </summary>
        private string _markerColor = "#f4af03";

        private long _number;
        private string _description;
        private string _currentStatus;
        private string _assignedUser;
        private string _workstream;
        private string _org;
        private string _workflow;
        private DateTime? _targetDate;
        private double _duration;
        private string _durationDisplay;
        private DateTime? _scheduleFromDate;
        private DateTime? _scheduleToDate;

        public long Number
        {
            get => _number;
            set => SetProperty(ref _number, value);
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public string CurrentStatus
        {
            get => _currentStatus;
            set => SetProperty(ref _currentStatus, value);
        }

        public string CurrentStatusId { get; set; }

        public string AssignedUserId { get; set; }

        public string AssignedUser
        {
            get => _assignedUser;
            set => SetProperty(ref _assignedUser, value);
        }

        public string Workstream
        {
            get => _workstream;
            set => SetProperty(ref _workstream, value);
        }

        public string Organisation
        {
            get => _org;
            set => SetProperty(ref _org, value);
        }

        public string Workflow
        {
            get => _workflow;
            set => SetProperty(ref _workflow, value);
        }

        public DateTime? TargetDate
        {
            get => _targetDate;
            set => SetProperty(ref _targetDate, value);
        }

        /// <summary>
        /// Formats the year, then the month number and month name in parentheses, then the day, and
        /// ends with a comma and a space. A null date shows "No Date".
        /// </summary>
        public string TargetDateDisplay => TargetDate?.ToString("yyyy (MM/MMMM) dd, ") ?? "No Date";

        public double Duration
        {
            get => _duration;
            set => SetProperty(ref _duration, value);
        }

        public string DurationDisplay
        {
            get => _durationDisplay;
            set => SetProperty(ref _durationDisplay, value);
        }

        public DateTime? ScheduleFromDate
        {
            get => _scheduleFromDate;
            set => SetProperty(ref _scheduleFromDate, value);
        }

        /// <summary>
        /// Converts the stored date to local time before formatting. An unset date yields null.
        /// </summary>
        public string ScheduleFromDisplay => ScheduleFromDate?.ToLocalTime().ToString("ddd MMM dd, yyyy") ?? null;

        public DateTime? ScheduleToDate
        {
            get => _scheduleToDate;
            set => SetProperty(ref _scheduleToDate, value);
        }

        public string ScheduleToDisplay => ScheduleToDate?.ToLocalTime().ToString("ddd MMM dd, yyyy") ?? null;

        /// <summary>
        /// The window is shown only when both ends are set. If either end is null, the text is "No
        /// Schedule Window".
        /// </summary>
        public string ScheduleDisplay => ScheduleFromDisplay != null && ScheduleToDisplay != null ? $"From {ScheduleFromDisplay} To {ScheduleToDisplay}" : "No Schedule Window";

        public string MarkerColor
        {
            get => _markerColor;
            set => SetProperty(ref _markerColor, value);
        }

        public Job Job { get; set; }
    }
}
