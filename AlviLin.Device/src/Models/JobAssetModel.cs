/*
 * Wraps a domain asset for display in a job's asset list. The constructor copies the id,
 * attributes, parent id and type name from the asset. Only TaskLinked, TaskName, ShowAttributes
 * and IsChild raise change notifications, so a bound view refreshes for changes to those four and
 * not for the plain properties.
 */
using AlviLin.DataDomain.Common.Models;
using Prism.Mvvm;
using System;
using System.Collections.Generic;

namespace AlviLin.Device.Models
{
    public class JobAssetModel : BindableBase
    {
        private bool _taskLinked;
        private string _taskName;
        private bool _showAttributes;
        private bool _isChild;

        /// <summary>
        /// The asset must be non-null. Name falls back to "N/A" when the asset has no type. IsChild
        /// is true exactly when ParentAssetId has a value, so a later change to ParentAssetId does
        /// not update IsChild.
        /// </summary>
        public JobAssetModel(Asset asset)
        {
            Asset = asset;
            Id = asset.Id;
            Attributes = asset.Attributes;
            Name = asset.AssetType?.Name ?? "N/A";
            ParentAssetId = asset.ParentAssetId;
            ShowAttributes = false;
            IsChild = ParentAssetId.HasValue ? true : false;
        }

        public ICollection<AssetAttribute> Attributes { get; set; }
        public Asset Asset { get; set; }
        public Guid Id { get; set; }
        public Guid? ParentAssetId { get; set; }
        public string Name { get; set; }

        public bool TaskLinked
        {
            get => _taskLinked;
            set => SetProperty(ref _taskLinked, value);
        }

        public string TaskName
        {
            get => _taskName;
            set => SetProperty(ref _taskName, value);
        }

        public bool ShowAttributes
        {
            get => _showAttributes;
            set => SetProperty(ref _showAttributes, value);
        }

        public bool IsChild
        {
            get => _isChild;
            set => SetProperty(ref _isChild, value);
        }

        public int Sequence { get; set; }
    }
}
