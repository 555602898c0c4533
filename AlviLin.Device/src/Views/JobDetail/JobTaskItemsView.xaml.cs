/*
 * Code-behind that turns this view's UI events into calls on its JobTaskItemsViewModel binding
 * context. It collapses and expands sections, clears or saves the signature pad, and opens
 * attachment lists by tab position.
 */
using System;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AlviLin.Device.ViewModels;
using Telerik.XamarinForms.Input;
using SignaturePad.Forms;

namespace AlviLin.Device.Views.JobDetail
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobTaskItemsView : ContentView
    {
        public JobTaskItemsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast throws InvalidCastException if BindingContext is another type; if it is null,
        /// the handlers that use ViewModel throw NullReferenceException.
        /// </summary>
        public JobTaskItemsViewModel ViewModel => (JobTaskItemsViewModel)BindingContext;

        protected void OnCollapseExpand(object sender, EventArgs e)
        {
            RadButton button = (RadButton)sender;
            // The button's grandparent must be a StackLayout with a second child holding the
            // collapsible content; any other layout makes the tap do nothing.
            StackLayout parent = button.Parent.Parent as StackLayout;
            if (parent != null)
            {
                if (parent.Children.Count > 1)
                {
                    // The arrow text and the content's visibility flip together, so their starting
                    // states in the markup must agree.
                    button.Text = button.Text == ">" ? "<" : ">";
                    parent.Children[1].IsVisible = !parent.Children[1].IsVisible;
                }
            }
        }

        
        private void OnHideSignatureBox(object sender, EventArgs e)
        {
            // The pad is cleared before hiding so that the box starts blank when it is shown
            // again.
            SignatureView.Clear();
            ViewModel.ShowSignBox = false;
        }

        private void OnSaveSignature(object sender, EventArgs e)
        {
            if (!SignatureView.IsBlank)
            {
                ViewModel.SaveSignature((SignaturePadView)SignatureView);
            } else
            {
                App.Current.MainPage.DisplayAlert("Warning", "You are not allowed to save blank signature", "OK");
            }
        }

        private void ShowPhotos(object sender, EventArgs e)
        {
            // Tabs are chosen by index (photos 0, notes 1, files 2), so reordering AttachmentTabs
            // changes which list each button opens.
            ViewModel.OnViewAttachmentList(AttachmentTabs.Items[0]);
        }

        private void ShowNotes(object sender, EventArgs e)
        {
            ViewModel.OnViewAttachmentList(AttachmentTabs.Items[1]);
        }

        private void ShowFiles(object sender, EventArgs e)
        {
            ViewModel.OnViewAttachmentList(AttachmentTabs.Items[2]);
        }

        private void OnListFocused(object sender, FocusEventArgs e)
        {
        }
        
        private void OnListTapped(object sender, EventArgs e)
        {
        }

        private void ShowLocation(object sender, EventArgs e)
        {
            ViewModel.ShowLocation();
        }
    }
}
