/*
 * Handles a tap on a list view group header by flipping its expanded state, then passing the
 * header context to a callback given at construction.
 */
using System;
using Telerik.XamarinForms.DataControls.ListView.Commands;

namespace AlviLin.Device.ViewModels
{
    public class ListViewGroupHeaderButtonTapped : ListViewCommand
    {
        private readonly Action<object> _onTapped;

        public ListViewGroupHeaderButtonTapped(Action<object> onTapped)
        {
            _onTapped = onTapped;
            // Binds this command to the list view's group header tap.
            Id = CommandId.GroupHeaderTap;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            var context = (Telerik.XamarinForms.DataControls.ListView.GroupHeaderContext)parameter;
            if (context != null)
            {
                // The toggle runs first, so the callback sees the new IsExpanded value; a null
                // parameter skips both.
                context.IsExpanded = !context.IsExpanded;
                _onTapped(context);
            }

        }
    }
}
