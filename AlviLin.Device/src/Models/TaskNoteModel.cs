/*
 * Wraps a job task note and its optional media for editing. The constructor copies the text and
 * media name into both the current properties and OldText and OldName, so edits can be compared
 * against the loaded values. IsNew and IsDeleted mark notes whose state must be saved. NewUrl
 * starts as the shared placeholder photo.
 */
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Models.JobModels;
using Prism.Mvvm;
using System;

namespace AlviLin.Device.Models
{
    public class TaskNoteModel : BindableBase
    {
        private Media _source;
        private string _name;
        private string _text;
        private string _modified;
        private string _url;
        private string _newUrl = JobTaskItemModel.DefaultPhoto;

        public Guid Id { get; set; }
        public string OldName { get; set; } = "";
        public JobTaskNote Parent { get; set; }

        public Media Photo
        {
            get => _source;
            set => SetProperty(ref _source, value);
        }

        /// <summary>
        /// The parent must be non-null. Without media, Name, Url and Photo stay null and NewUrl
        /// keeps the placeholder. Modified shows the parent's modification time in local time in
        /// the full date and short time pattern.
        /// </summary>
        public TaskNoteModel(JobTaskNote parent, Media media, string modifiedBy)
        {
            Id = parent.Id;
            Parent = parent;
            if (media != null)
            {
                Photo = media;
                Name = media.Name;
                OldName = media.Name;
                Url = media.Url;
                NewUrl = Url;
            }
           
            Modified = $"By {modifiedBy} on {parent.ModifiedTime.ToLocalTime():f}";
            Text = parent.Text;
            OldText = parent.Text;
        }

        /// <summary>
        /// Leaves every value at its default except OldName, which is empty, and NewUrl, which is
        /// the placeholder.
        /// </summary>
        public TaskNoteModel()
        {
            
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        public string Modified
        {
            get => _modified;
            set => SetProperty(ref _modified, value);
        }

        public string Url
        {
            get => _url;
            set => SetProperty(ref _url, value);
        }

        public string NewUrl
        {
            get => _newUrl;
            set => SetProperty(ref _newUrl, value);
        }

        public bool IsNew { get; set; }
        public bool IsDeleted { get; set; }
        public string OldText { get; set; }
    }
}
