// Stands in for Telerik UI for Xamarin (the event arguments of RadListView), written from this app's callers.
using System;

namespace Telerik.XamarinForms.DataControls.ListView
{
    /// <summary>An item was held down (long press).</summary>
    public class ItemHoldEventArgs : EventArgs
    {
        public ItemHoldEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }

    /// <summary>Dragging an item to reorder it starts; setting Cancel stops it.</summary>
    public class ReorderStartingEventArgs : EventArgs
    {
        public ReorderStartingEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }

        public bool Cancel { get; set; }
    }

    /// <summary>A group header was tapped (after the tap opened or closed its group).</summary>
    public class GroupHeaderTapEventArgs : EventArgs
    {
    }

    /// <summary>A tap opened or closed one group.</summary>
    public class ListViewGroupExpandStateChangedEventArgs : EventArgs
    {
    }
}
