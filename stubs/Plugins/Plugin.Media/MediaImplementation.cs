// Stand-in for Plugin.Media's implementation: copies the image the user gives the camera or the
// gallery into the app's folders, at the size and quality the options ask for (SkiaSharp).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using SkiaSharp;

namespace Plugin.Media
{
    class MediaImplementation : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// Always true in this stub, whatever the machine has, unlike Plugin.Media, which reports
        /// whether the device has a camera.
        /// </summary>
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            options = options ?? new StoreCameraMediaOptions();
            // No camera screen opens here: the host's Camera delegate supplies a file path. An
            // unset delegate, an empty path or a file that does not exist counts as a cancel, and
            // null comes back.
            var source = await Ask(CrossMedia.Camera);
            if (source == null)
                return null;

            var name = string.IsNullOrEmpty(options.Name) ? $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}.jpg" : options.Name;
            var path = Path.Combine(CrossMedia.DataFolder, "Pictures", options.Directory ?? "", name);
            Save(source, path, options.PhotoSize, options.CompressionQuality);

            string albumPath = null;
            if (options.SaveToAlbum)
            {
                albumPath = Path.Combine(CrossMedia.DataFolder, "DCIM", options.Directory ?? "", name);
                Directory.CreateDirectory(Path.GetDirectoryName(albumPath));
                File.Copy(path, albumPath, true);
            }
            return new MediaFile(path, albumPath);
        }

        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            options = options ?? new PickMediaOptions();
            var source = await Ask(CrossMedia.Gallery);
            if (source == null)
                return null;

            var path = Path.Combine(CrossMedia.DataFolder, "cache", Path.GetFileName(source));
            Save(source, path, options.PhotoSize, options.CompressionQuality);
            return new MediaFile(path, null);
        }

        static async Task<string> Ask(Func<Task<string>> source)
        {
            var path = source == null ? null : await source();
            return string.IsNullOrEmpty(path) || !File.Exists(path) ? null : Path.GetFullPath(path);
        }

        /// <summary>
        /// Writes the image at source to path, scaled by size and encoded in the format of path's
        /// extension (JPEG at quality unless .png or .webp). A file that is no image is copied as it is.
        /// </summary>
        static void Save(string source, string path, PhotoSize size, int quality)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var scale = size == PhotoSize.Small ? 0.25 : size == PhotoSize.Medium ? 0.5 : size == PhotoSize.Large ? 0.75 : 1;
            var extension = Path.GetExtension(path).ToLowerInvariant();
            var format = extension == ".png" ? SKEncodedImageFormat.Png : extension == ".webp" ? SKEncodedImageFormat.Webp : SKEncodedImageFormat.Jpeg;
            quality = Math.Max(0, Math.Min(100, quality));

            using (var codec = SKCodec.Create(source))
            {
                if (codec == null || (scale == 1 && quality == 100 && codec.EncodedFormat == format))
                {
                    if (!string.Equals(source, Path.GetFullPath(path), StringComparison.Ordinal))
                        File.Copy(source, path, true);
                    return;
                }
            }

            using (var bitmap = SKBitmap.Decode(source))
            {
                var width = Math.Max(1, (int)Math.Round(bitmap.Width * scale));
                var height = Math.Max(1, (int)Math.Round(bitmap.Height * scale));
                using (var scaled = scale == 1 ? bitmap.Copy() : bitmap.Resize(new SKImageInfo(width, height), SKFilterQuality.High))
                using (var image = SKImage.FromBitmap(scaled))
                using (var data = image.Encode(format, quality))
                using (var file = File.Create(path))
                {
                    data.SaveTo(file);
                }
            }
        }
    }
}
