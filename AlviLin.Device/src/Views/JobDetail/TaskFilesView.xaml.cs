/*
 * Code-behind for a view of task files: a tapped row's download request goes to the view model set
 * as this view's binding context.
 */
using AlviLin.Device.Models;
using AlviLin.Device.Services;
using AlviLin.Device.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device.Views.JobDetail
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskFilesView : ContentView
    {
        public TaskFilesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast throws if the binding context is another type and gives null if none is set.
        /// </summary>
        public JobTaskItemsViewModel ViewModel => (JobTaskItemsViewModel)BindingContext;

        public void OnDownload(object sender, EventArgs e)
        {
            // Only controls whose own context is a TaskNoteModel trigger a download.
            if (((View)sender).BindingContext is TaskNoteModel item)
            {
                ViewModel.OnStartDownload(item, item.Url);
            }
        }

        void OnDeleteFile(object sender, EventArgs e)
        {

        }
    }
}
