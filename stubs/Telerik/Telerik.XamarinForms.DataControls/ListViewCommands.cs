// Stands in for Telerik UI for Xamarin (the commands of RadListView), written from this app's callers.
namespace Telerik.XamarinForms.DataControls.ListView.Commands
{
    /// <summary>The user action a list view command replaces.</summary>
    public enum CommandId
    {
        GroupHeaderTap
    }

    /// <summary>
    /// A command in RadListView.Commands: on the action named by Id the list runs Execute (with the
    /// GroupHeaderContext for GroupHeaderTap) instead of its own handling, when CanExecute allows.
    /// </summary>
    public abstract class ListViewCommand
    {
        public CommandId Id { get; set; }

        public virtual bool CanExecute(object parameter) => true;

        public virtual void Execute(object parameter)
        {
        }
    }
}
