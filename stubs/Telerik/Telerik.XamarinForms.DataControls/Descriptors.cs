// Stands in for Telerik UI for Xamarin (the sort, group and filter descriptors of RadListView), written from
// this app's callers. RadListView applies them: filters (all must pass), then sorts (in order), then groups.
using System;
using System.Collections.Generic;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls.ListView
{
    public abstract class SortDescriptorBase : BindableObject
    {
        public static readonly BindableProperty SortOrderProperty =
            BindableProperty.Create(nameof(SortOrder), typeof(SortOrder), typeof(SortDescriptorBase), SortOrder.Ascending);

        public SortOrder SortOrder
        {
            get => (SortOrder)GetValue(SortOrderProperty);
            set => SetValue(SortOrderProperty, value);
        }

        /// <summary>The value of an item this descriptor sorts by.</summary>
        internal abstract object GetKey(object item);
    }

    /// <summary>Sorts by the value of the item's property PropertyName.</summary>
    public class PropertySortDescriptor : SortDescriptorBase
    {
        public static readonly BindableProperty PropertyNameProperty =
            BindableProperty.Create(nameof(PropertyName), typeof(string), typeof(PropertySortDescriptor), null);

        public string PropertyName
        {
            get => (string)GetValue(PropertyNameProperty);
            set => SetValue(PropertyNameProperty, value);
        }

        internal override object GetKey(object item) => PropertyValue.Get(item, PropertyName);
    }

    public abstract class GroupDescriptorBase : BindableObject
    {
        public static readonly BindableProperty SortOrderProperty =
            BindableProperty.Create(nameof(SortOrder), typeof(SortOrder), typeof(GroupDescriptorBase), SortOrder.Ascending);

        /// <summary>The order of the groups by their keys.</summary>
        public SortOrder SortOrder
        {
            get => (SortOrder)GetValue(SortOrderProperty);
            set => SetValue(SortOrderProperty, value);
        }

        /// <summary>The key of the group an item falls into.</summary>
        internal abstract object GetKey(object item);
    }

    /// <summary>Groups by the value of the item's property PropertyName.</summary>
    public class PropertyGroupDescriptor : GroupDescriptorBase
    {
        public static readonly BindableProperty PropertyNameProperty =
            BindableProperty.Create(nameof(PropertyName), typeof(string), typeof(PropertyGroupDescriptor), null);

        public string PropertyName
        {
            get => (string)GetValue(PropertyNameProperty);
            set => SetValue(PropertyNameProperty, value);
        }

        internal override object GetKey(object item) => PropertyValue.Get(item, PropertyName);
    }

    /// <summary>Groups by the key KeyExtractor gives for an item.</summary>
    public class DelegateGroupDescriptor : GroupDescriptorBase
    {
        public Func<object, object> KeyExtractor { get; set; }

        internal override object GetKey(object item) => KeyExtractor?.Invoke(item);
    }

    public abstract class FilterDescriptorBase : BindableObject
    {
        /// <summary>Whether an item stays in the list.</summary>
        internal abstract bool PassesFilter(object item);
    }

    /// <summary>Keeps the items Filter accepts.</summary>
    public class DelegateFilterDescriptor : FilterDescriptorBase
    {
        public Func<object, bool> Filter { get; set; }

        internal override bool PassesFilter(object item) => Filter == null || Filter(item);
    }

    /// <summary>Reads property paths ("A" or "A.B") of items, and orders the values found.</summary>
    internal static class PropertyValue
    {
        internal static object Get(object item, string path)
        {
            if (string.IsNullOrEmpty(path)) return item;
            foreach (var name in path.Split('.'))
            {
                if (item == null) return null;
                item = item.GetType().GetProperty(name)?.GetValue(item);
            }
            return item;
        }

        /// <summary>Nulls first; values of one comparable type by their own order; others by their text.</summary>
        internal static readonly IComparer<object> Comparer = Comparer<object>.Create((a, b) =>
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (a.GetType() == b.GetType() && a is IComparable comparable) return comparable.CompareTo(b);
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
        });
    }
}
