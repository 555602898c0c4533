/*
 * Opens a file in whichever installed app handles its type. The path-based OpenFile picks a MIME
 * type from the file extension. The overload then turns the file into a content URI through the
 * app's FileProvider and starts a view intent from the application context.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;
using AlviLin.Device.Interfaces;

namespace AlviLin.Device.Droid.DependencyServices
{
    public class AndroidFileService : AFileService
    {
        private readonly Context _context;
        private IPlatformFilePath _environment;

        public AndroidFileService(IPlatformFilePath environment)
        {
            this._context = global::Android.App.Application.Context;
            this._environment = environment;
        }
        public override string PickFile()
        {
            throw new NotImplementedException();
        }

        public override void OpenFile(string filePath)
        {
            var fileToOpen = new Java.IO.File(filePath);
            fileToOpen.SetReadable(true);

            var ext = System.IO.Path.GetExtension(filePath).ToLower();
            string mime = "";

            switch (ext)
            {
                case ".txt":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".doc":
                case ".docx":
                    {
                        mime = "application/msword";
                        break;
                    }
                case ".pdf":
                    {
                        mime = "application/pdf";
                        break;
                    }
                case ".xls":
                case ".xlsx":
                    {
                        mime = "application/vnd.ms-excel";
                        break;
                    }
                case ".jpg":
                case ".jpeg":
                case ".png":
                    {
                        mime = "image/jpeg";
                        break;
                    }
                default:
                    {
                        mime = "*/*";
                        break;
                    }
            }

            OpenFile(fileToOpen, mime);
        }

        /// <summary>
        /// The authority '&lt;package&gt;.fileprovider' must match a FileProvider the app declares;
        /// otherwise GetUriForFile fails and no activity starts.
        /// </summary>
        public void OpenFile(Java.IO.File fileToOpen, string mime)
        {
            var applicationContext = global::Android.App.Application.Context;
            var packageName = applicationContext.PackageName;

            var apkURI = FileProvider.GetUriForFile(applicationContext, $"{packageName}.fileprovider", fileToOpen);
            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(apkURI, mime);
            // GrantReadUriPermission lets the receiving app read the content URI. NewTask is
            // needed because the intent is started from the application context rather than from
            // an activity.
            intent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.ReorderToFront | ActivityFlags.ClearTop | ActivityFlags.NewTask);
            _context.StartActivity(intent);
        }
    }
}
