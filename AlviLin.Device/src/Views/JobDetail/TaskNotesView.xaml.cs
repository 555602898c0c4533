/*
 * Connects a notes panel to the JobTaskItemsViewModel in its BindingContext, forwarding each add,
 * view, save and delete action to that view model. Each binding-context change creates a new "Add
 * Note" toolbar item and gives it to the view model. Hiding the viewer puts back the selected
 * note's earlier text before showing the list again.
 */
using System;
using AlviLin.Device.Models;
using AlviLin.Device.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device.Views.JobDetail {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskNotesView : ContentView {
        public TaskNotesView() {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            var item = new ToolbarItem() { Text = "Add Note", Order = ToolbarItemOrder.Primary, Priority = 0 };
            item.Clicked += OnAddNote;
            ViewModel.AddNoteToolbarItem = item;
        }

        public JobTaskItemsViewModel ViewModel => (JobTaskItemsViewModel) BindingContext;

        private void OnViewNote(object sender, EventArgs e) {
            // The tapped element's BindingContext is its note row; `as` yields null for anything
            // else, so such taps do nothing.
            var note = ((View) sender).BindingContext as TaskNoteModel;
            if (note != null) {
                ViewModel.ViewNote(note);
            }
        }

        private void OnDeleteNote(object sender, EventArgs e) {
            ViewModel.DeleteNote();
        }

        private void OnAddNote(object sender, EventArgs e) {
            ViewModel.AddNote();
        }


        private void OnHideViewer(object sender, EventArgs e) {
            // Copying OldText back into Text drops edits that were never saved.
            ViewModel.SelectedTaskNote.Text = ViewModel.SelectedTaskNote.OldText;
            ViewModel.ShowNoteViewer = false;
            ViewModel.ShowList = true;
        }

        private void OnSaveNote(object sender, EventArgs e) {
            ViewModel.SaveNote();
        }
    }
}
