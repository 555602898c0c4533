/*
 * Routes taps, holds and add-button presses on the job task list to the view model. A hold, or on
 * UWP the start of a reorder drag, selects the task and awaits its ad-hoc options. A plain
 * selection opens the task unless it is a task set. The add button lists ad-hoc items for a task
 * set. The two fields are shared between these handlers, so that a selection event raised during a
 * hold is ignored.
 */
using System;
using System.Collections.Specialized;
using Microsoft.EntityFrameworkCore.Internal;
using Prism.Unity;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AlviLin.Device.ViewModels;
using AlviLin.Device.Models;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Point = System.Drawing.Point;



namespace AlviLin.Device.Views.JobDetail
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobTasksView 
    {

        /// <summary>
        /// Set true while a hold or reorder handler awaits the options, so
        /// TaskList_OnSelectionChanged skips that selection.
        /// </summary>
        private bool _tapHandled = false;
        /// <summary>
        /// Holds the item whose options are being shown; on UWP a non-null value stops a second
        /// reorder start from opening options again.
        /// </summary>
        private object _sender = null;

        public JobTasksView()
        {
            InitializeComponent();
            
            // The platform is compared by its text form, ignoring case.
            if ($"{DeviceInfo.Platform}".Equals("uwp", StringComparison.OrdinalIgnoreCase))
            {
                // this holds true only for the UWP windows version of the app
                TaskList.IsItemsReorderEnabled = true;
            }
         }

        public JobTaskViewModel ViewModel => (JobTaskViewModel) BindingContext;

        


        private void OnAddTask(object sender, EventArgs e)
        {
            // The sender's binding context is the row's model; nothing happens unless it is a
            // JobTaskModel whose Task is a JobTaskSet.
            var model = ((BindableObject) sender).BindingContext as JobTaskModel;
            

            if (model != null)
            {
                var items = model.Task as DataDomain.Common.Models.JobModels.JobTaskSet;
                if (items != null)
                {
                    ViewModel.ShowAdhocItemList(items);
                }
                
            }
        }

        private async void TaskList_OnReorderStarting(object sender, ReorderStartingEventArgs e)
        {
            
            // The reorder is always cancelled, so items never move; on UWP the drag only serves to
            // open the options.
            e.Cancel = true;
            if ($"{DeviceInfo.Platform}".Equals("uwp", StringComparison.OrdinalIgnoreCase))
            {
                if (_sender == null)
                {
                    _sender = e.Item;
                    if (_sender is JobTaskModel item)
                    {
                        _tapHandled = true;

                        ViewModel.SelectedTask = item;
                        await ViewModel.ShowAdHocOptions(item);
                        _sender = null;

                    }

                    _tapHandled = false;
                }
            }
        }

        private async void TaskList_OnItemHold(object sender, ItemHoldEventArgs e)
        {
            _sender = e.Item;

            if (_sender is JobTaskModel item)
            {
                _tapHandled = true;
                ViewModel.SelectedTask = item;
                await ViewModel.ShowAdHocOptions(item);
                _sender = null;

            }

            _tapHandled = false;
        }

        private async void TaskList_OnSelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            object newItem = null;
            // New items take priority; otherwise a removed item counts as selected only if its Id
            // matches the view model's SelectedTask, e.g. Id 5 against SelectedTask Id 5.
            if (e.NewItems != null && e.NewItems.Any())
            {
                newItem = e.NewItems[0];
            }
            else if (e.OldItems != null)
            {
                if (e.OldItems.Any())
                {
                    // this obnoxious piece is here to handle the dropping back of the item in Uwp
                    if (e.OldItems[0] is JobTaskModel item)
                    {
                        if (ViewModel.SelectedTask != null)
                        {
                            newItem = e.OldItems[0];
                            if (item.Id != ViewModel.SelectedTask.Id)
                            {
                                newItem = null;
                            }
                        }
                    }
                }
            }

            if (newItem != null)
            {
                if (!_tapHandled)
                {
                    if (newItem is JobTaskModel item)
                    {
                        // Task sets are not opened here; their items are added through OnAddTask.
                        if (!item.IsTaskSet)
                        {
                            ViewModel.SelectedTask = item;
                            await ViewModel.ViewTask(item);

                        }
                    }

                    // The shared state and the list selection are reset after handling, whether or
                    // not a task was opened.
                    _sender = null;
                    _tapHandled = false;
                    TaskList.SelectedItem = null;
                }
            }
        }
    }
}
