// Stands in for Telerik UI for Xamarin (the group of a RadListView and the list's data view), written from
// this app's callers.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Telerik.XamarinForms.DataControls.ListView
{
    /// <summary>
    /// One group of a grouped RadListView; the binding context of its group header. Items holds the
    /// group's items; ChildItems its sub-groups, or its items when it has none. Setting IsExpanded shows
    /// or hides the group's items.
    /// </summary>
    public class GroupHeaderContext : INotifyPropertyChanged
    {
        bool _isExpanded;

        internal GroupHeaderContext(object key, IReadOnlyList<object> items, bool isExpanded)
        {
            Key = key;
            Items = items;
            ChildItems = items;
            _isExpanded = isExpanded;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Key { get; }

        public IReadOnlyList<object> Items { get; }

        public IReadOnlyList<object> ChildItems { get; internal set; }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value) return;
                _isExpanded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
            }
        }
    }

    /// <summary>The groups a RadListView shows now (after filtering and sorting), as GetDataView gives them.</summary>
    public class ListViewDataView
    {
        readonly IReadOnlyList<GroupHeaderContext> _groups;

        internal ListViewDataView(IReadOnlyList<GroupHeaderContext> groups)
        {
            _groups = groups;
        }

        /// <summary>The top groups for null, else the sub-groups of the given group.</summary>
        public IReadOnlyList<GroupHeaderContext> GetGroups(object parentGroup)
        {
            if (parentGroup == null) return _groups;
            return ((parentGroup as GroupHeaderContext)?.ChildItems ?? new object[0]).OfType<GroupHeaderContext>().ToList();
        }

        public bool GetIsExpanded(object group) => (group as GroupHeaderContext)?.IsExpanded == true;

        public void ExpandAll() => SetAll(_groups, true);

        public void CollapseAll() => SetAll(_groups, false);

        static void SetAll(IEnumerable<GroupHeaderContext> groups, bool expanded)
        {
            foreach (var group in groups)
            {
                group.IsExpanded = expanded;
                SetAll(group.ChildItems.OfType<GroupHeaderContext>(), expanded);
            }
        }
    }
}
