using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using AlviLin.Device.Foundation.Converters;
using Newtonsoft.Json;

namespace AlviLin.Device.Interfaces
{
    /// <summary>
    /// File work shared by the platforms; the platform picks and opens files.
    /// </summary>
    public abstract class AFileService
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png" };

        public abstract string PickFile();

        public abstract void OpenFile(string filePath);

        public IEnumerable<string> GetImageFiles(string folder)
        {
            if (!Directory.Exists(folder))
                return Enumerable.Empty<string>();
            return Directory.EnumerateFiles(folder)
                .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())).ToList();
        }

        public FileInfo GetFileInfo(string filePath) => new FileInfo(filePath);

        public void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        public bool FileExists(string filePath) => !string.IsNullOrEmpty(filePath) && File.Exists(filePath);

        /// <summary>
        /// A file name with every character that is not a letter, digit, dot, dash or underscore
        /// replaced by an underscore.
        /// </summary>
        public static string HandleSpecialChars(string fileName)
        {
            return Regex.Replace(fileName ?? "", @"[^\w\.\-]", "_");
        }

        /// <summary>
        /// Entities refer back to their parents, so reference loops are skipped; abstract models are
        /// read as their known types.
        /// </summary>
        public static JsonSerializerSettings GetSerializerSettings(JsonConverter[] converters = null)
        {
            var settings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
            if (converters != null)
            {
                foreach (var converter in converters)
                    settings.Converters.Add(converter);
            }
            settings.Converters.Add(new KnownTypeConverter());
            return settings;
        }

        public static string SerializeObject(object target)
        {
            return JsonConvert.SerializeObject(target, GetSerializerSettings());
        }

        public static string SerializeObject(object target, JsonSerializerSettings settings)
        {
            return JsonConvert.SerializeObject(target, settings);
        }

        /// <summary>
        /// Zips the file beside itself and returns the zip's path.
        /// </summary>
        public static string CompressFile(FileInfo file)
        {
            var zipPath = file.FullName + ".zip";
            if (File.Exists(zipPath))
                File.Delete(zipPath);
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                zip.CreateEntryFromFile(file.FullName, file.Name);
            }
            return zipPath;
        }
    }
}
