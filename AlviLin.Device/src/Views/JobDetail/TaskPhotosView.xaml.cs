/*
 * Code-behind for a Xamarin.Forms view that passes taps on task photo notes to the
 * JobTaskItemsViewModel held as its binding context. When the binding context changes, it gives
 * the view model an "Add Photo" toolbar item wired to the add handler. Gallery picking runs here:
 * the picked file is copied into the view model's file folder under a name built from the task
 * title, the user name and a UTC timestamp, and the copy's path becomes the selected note's
 * NewUrl.
 */
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Models;
using AlviLin.Device.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device.Views.JobDetail
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskPhotosView : ContentView
    {
        public TaskPhotosView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A new toolbar item is created and subscribed on every binding context change. A
            // binding context that is not a JobTaskItemsViewModel makes the ViewModel cast throw.
            ViewModel.AddPhotoToolbarItem = new ToolbarItem
            {
                Text = "Add Photo",
                Priority = 0,
                Order = ToolbarItemOrder.Default
            };
            ViewModel.AddPhotoToolbarItem.Clicked += OnAddPhoto;
        }


        public JobTaskItemsViewModel ViewModel => (JobTaskItemsViewModel)BindingContext;



        #region Task Actions

        public void OnDownload(object sender, EventArgs e)
        {
            // Taps whose button is not bound to a TaskNoteModel are ignored.
            if (((Button)sender).BindingContext is TaskNoteModel note)
            {
                ViewModel.OnStartDownload(note, note.Url);
            }
        }

        private void OnDeletePhoto(object sender, EventArgs e)
        {
            ViewModel.DeletePhoto();
        }

        private void OnEditPhoto(object sender, EventArgs e)
        {
            if (((View)sender).BindingContext is TaskNoteModel note)
            {
                ViewModel.EditPhoto(note);
            }
        }

        private void OnAddPhoto(object sender, EventArgs e)
        {
            ViewModel.AddPhoto();
        }


        #endregion


        #region Photo Actions


        private async void OnShowCamera(object sender, EventArgs e)
        {
            await ViewModel.TakePicture();
        }


        private async void OnPickPhoto(object sender, EventArgs e)
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                    return;
                }

                // hh is the 12-hour clock, so 15:04:05 UTC gives a time part of 03-04-05.
                var ts = DateTime.UtcNow.ToString("dd-MM-yyyy_hh-mm-ss");

                // The compression setting is an index into PhotoCompression, and the size setting
                // is an integer cast to PhotoSize.
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    CompressionQuality = AlviLinSettings.PhotoCompression[ViewModel.JobDetailPage.Settings.CompressionQuality],
                    PhotoSize = (PhotoSize)(ViewModel.JobDetailPage.Settings.PhotoSize)
                });

                // A cancelled pick returns null and leaves the note unchanged, but the finally
                // block still runs.
                if (file == null)
                    return;

                if (File.Exists(file.Path))
                {
                    // For example, /x/IMG_1.jpg gives IMG_1.jpg and then jpg. A name with no dot
                    // yields the whole name as its extension.
                    var fileName = file.Path.Substring(file.Path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    var extension = fileName.Substring(fileName.LastIndexOf('.') + 1);
                    var newFileName = $"{ViewModel.SelectedTask.Title}_{ViewModel.CurrentUser.UserName}_{ts}.{extension}";
                    var fileLocation = Path.Combine(ViewModel.FilePath, AFileService.HandleSpecialChars(newFileName));
                    // Overwriting lets a repeat pick within the same second replace the earlier
                    // copy. The source is deleted afterwards, so only the copy remains.
                    File.Copy(file.Path, fileLocation, true);
                    ViewModel.SelectedTaskNote.NewUrl = fileLocation;
                    File.Delete(file.Path);
                }
                file.Dispose();
                return;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("ERROR: {0}", ex);
            }
            finally
            {
                // This runs on success, on early return and after a logged exception.
                ViewModel.HideBackButton();
            }

        }


        #endregion
        #region Photo Viewer Actions

        private void OnHideViewer(object sender, EventArgs e)
        {
            // Closing the viewer puts back the saved name and text, which discards any unsaved
            // edits, and then shows the list again.
            ViewModel.SelectedTaskNote.Name = ViewModel.SelectedTaskNote.OldName;
            ViewModel.SelectedTaskNote.Text = ViewModel.SelectedTaskNote.OldText;
            ViewModel.ShowList = true;
            ViewModel.ShowPhotoViewer = false;
        }


        private void OnSavePhoto(object sender, EventArgs e)
        {
            ViewModel.SavePhoto();
        }


        #endregion


    }
}
