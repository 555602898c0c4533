// Stand-in for Plugin.Settings' CrossSettings: the app's settings, kept as key/values in a JSON file
// (Settings.json) in the app's data folder.
using System;
using System.IO;
using System.Reflection;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        /// <summary>Environment variable the start sets to the app's data folder.</summary>
        public const string DataFolderVariable = "APP_DATA_DIR";

        static readonly Lazy<ISettings> _current = new Lazy<ISettings>(() => new SettingsImplementation());
        static string _dataFolder;

        public static ISettings Current => _current.Value;

        /// <summary>
        /// Folder of Settings.json: set here, else from APP_DATA_DIR, else the user's local app data
        /// folder under the name of the program.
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
