/*
 * Saves what was drawn on a SignaturePad view as a PNG under the public Downloads folder. It
 * returns the file's full path, or null when there is nothing to save or saving fails.
 */
using System;
using System.IO;
using System.Linq;
using Android.OS;
using AlviLin.Device.Interfaces;
using SignaturePad.Forms;
using Xamarin.Forms;

namespace AlviLin.Device.Droid.DependencyServices
{
    public class AndroidSignatureService : ISignService
    {
        /// <summary>
        /// Signatures go under the public Downloads folder in AlviLinSignatures.
        /// </summary>
        public string GetFolder()
        {
            string folder = Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, global::Android.OS.Environment.DirectoryDownloads);
            return string.Format("{0}{1}AlviLinSignatures", folder, Path.DirectorySeparatorChar).ToString();
        }

        /// <summary>
        /// Returns null for a null name, for a pad with no points, or for any exception while
        /// creating the folder or writing. Example: destFileName 'job42' is written to
        /// GetFolder()/job42.png, replacing an existing file of that name.
        /// </summary>
        public async System.Threading.Tasks.Task<string> SaveSignature(SignaturePadView signaturePad, string destFileName)
        {
            if (destFileName == null) { return null; }

            if (signaturePad.Points.Any())
            {
                string directory = GetFolder();
                string file = Path.Combine(directory, destFileName + ".png");

                try
                {
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    // Strokes are rendered black on a white background, and both streams are
                    // disposed before the path is returned.
                    using (Stream bitmap = await signaturePad.GetImageStreamAsync(SignatureImageFormat.Png, Color.Black, Color.White))
                    using (FileStream dest = File.Create(file))
                    {
                        await bitmap.CopyToAsync(dest);
                        return file;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return null;
        }
    }
}
