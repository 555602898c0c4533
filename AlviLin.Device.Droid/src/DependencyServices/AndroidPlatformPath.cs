/*
 * Resolves the Android storage locations the app uses. The database file and the app data folder
 * sit in the personal folder. Signatures and downloaded files go under the shared Downloads
 * directory of external storage.
 */
using System;
using AlviLin.Device.Interfaces;
using System.IO;
using Android.OS;

namespace AlviLin.Device.Droid.DependencyServices
{
    public class AndroidPlatformPath : IPlatformFilePath
    {
        public AndroidPlatformPath()
        {
        }

        /// <summary>
        /// Creates an empty alvilin.db in the personal folder on the first call, so the returned
        /// path names an existing file.
        /// </summary>
        public string GetDbPath()
        {
            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string dbPath = System.IO.Path.Combine(folder, "alvilin.db");
            if (!System.IO.File.Exists(dbPath))
            {
                System.IO.File.Create(dbPath);
            }

            return dbPath;
        }

        public string GetApplicationPath()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        }

        /// <summary>
        /// Builds the same path as AndroidSignatureService.GetFolder but does not create the
        /// folder.
        /// </summary>
        public string GetSignatureFolder()
        {
            string folder = System.IO.Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, global::Android.OS.Environment.DirectoryDownloads);
            return string.Format("{0}{1}AlviLinSignatures", folder, Path.DirectorySeparatorChar).ToString();
        }

        /// <summary>
        /// Example: subFolder 'jobs' gives &lt;external
        /// storage&gt;/&lt;Downloads&gt;/AlviLinFiles/jobs. Directory.CreateDirectory also creates
        /// any missing parent, so the whole chain exists on return. A null subFolder returns the
        /// AlviLinFiles folder itself.
        /// </summary>
        public string GetDownloadFolderPath(string subFolder = null)
        {
            string folder = System.IO.Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, global::Android.OS.Environment.DirectoryDownloads);
            folder = string.Format("{0}{1}AlviLinFiles", folder, Path.DirectorySeparatorChar).ToString();
            if (subFolder != null) folder = string.Format("{0}{1}{2}", folder, Path.DirectorySeparatorChar, subFolder);

            ///Check Exist folder
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return folder;
        }

        /// <summary>
        /// With overwrite false, File.Copy throws if the target already exists.
        /// </summary>
        public void CopyFile(string source, string target, bool overwrite)
        {
            System.IO.File.Copy(source, target, overwrite);
        }
    }
}
