// Stand-in for Plugin.Media's abstractions: the media interface, the photo file it hands back and
// the options the app passes to the camera and the gallery.
using System;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }

        /// <summary>The photo the camera took, or null when the user cancelled.</summary>
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        /// <summary>The photo picked from the gallery, or null when the user cancelled.</summary>
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    public sealed class MediaFile : IDisposable
    {
        internal MediaFile(string path, string albumPath)
        {
            Path = path;
            AlbumPath = albumPath;
        }

        /// <summary>The app's own copy of the photo.</summary>
        public string Path { get; }

        /// <summary>The copy in the phone's album, null when none was saved there.</summary>
        public string AlbumPath { get; }

        /// <summary>The file holds no open stream; the files stay until the app deletes them.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>The size of the photo handed back: a quarter, half, three quarters or all of the original's width and height.</summary>
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full
    }

    public class StoreMediaOptions
    {
        /// <summary>Folder under the app's pictures folder.</summary>
        public string Directory { get; set; }

        /// <summary>File name of the photo; its extension chooses the image format.</summary>
        public string Name { get; set; }
    }

    public class StoreCameraMediaOptions : StoreMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        /// <summary>JPEG quality, 0 to 100.</summary>
        public int CompressionQuality { get; set; } = 100;

        /// <summary>Also keep a copy in the phone's album.</summary>
        public bool SaveToAlbum { get; set; }
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        /// <summary>JPEG quality, 0 to 100.</summary>
        public int CompressionQuality { get; set; } = 100;
    }
}
