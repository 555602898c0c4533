// Stand-in for Plugin.Media's CrossMedia: the phone's camera and gallery. The phone (the host) sets
// Camera and Gallery to hand over the image file the user gives it; unset, the user cancels.
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        /// <summary>Environment variable the start sets to the app's data folder.</summary>
        public const string DataFolderVariable = "APP_DATA_DIR";

        static readonly Lazy<IMedia> _current = new Lazy<IMedia>(() => new MediaImplementation());
        static string _dataFolder;

        public static IMedia Current => _current.Value;

        /// <summary>The camera: the path of the image the user takes, or null when the user cancels.</summary>
        public static Func<Task<string>> Camera { get; set; }

        /// <summary>The gallery: the path of the image the user picks, or null when the user cancels.</summary>
        public static Func<Task<string>> Gallery { get; set; }

        /// <summary>
        /// The app's data folder, which holds its Pictures, DCIM (album) and cache folders: set here,
        /// else from APP_DATA_DIR, else the user's local app data folder under the name of the program.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                if (!string.IsNullOrEmpty(_dataFolder))
                    return _dataFolder;
                var folder = Environment.GetEnvironmentVariable(DataFolderVariable);
                if (!string.IsNullOrEmpty(folder))
                    return folder;
                var app = Assembly.GetEntryAssembly()?.GetName().Name ?? "App";
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), app);
            }
            set => _dataFolder = value;
        }
    }
}
