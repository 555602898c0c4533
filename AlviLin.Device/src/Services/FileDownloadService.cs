/*
 * Maps a file name to a path under the application folder or the download folder and starts an
 * asynchronous download only when that file is missing or an overwrite is asked for. It returns
 * the path at once, before the bytes arrive. The completion handler writes the bytes and opens the
 * file through the file service when the download came from DownloadAndOpen. LocalPath and
 * _toOpenFile are shared by the calls and the handler, which loads them again from the state each
 * download carries.
 */
using System;
using System.IO;
using System.Net;
using AlviLin.Device.Interfaces;

namespace AlviLin.Device.Services
{
    /// <summary>
    /// Each download runs on a client of its own and carries its path and open flag to the
    /// completion handler, so downloads may overlap (a WebClient runs one at a time).
    /// </summary>
    public class FileDownloadService : IFileDownloadService
    {
        /// <summary>
        /// This client's completion goes to the same handler, but StartDownload runs each download
        /// on a new client.
        /// </summary>
        protected readonly WebClient WebClient;
        protected readonly IPlatformFilePath Platform;
        protected readonly AFileService FileService;
        private bool _toOpenFile;
        private string LocalPath { get; set; }

        private readonly object _downLoadLock = new object();

        public FileDownloadService(IPlatformFilePath platform, AFileService fileService)
        {
            Platform = platform;
            FileService = fileService;
            WebClient = new WebClient();
            WebClient.DownloadDataCompleted += WebClient_DownloadDataCompleted;
        }

        private void WebClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            try
            {
                // The state holds the path and open flag taken when the download began; a failed
                // download, whose Result throws, and any write error are both swallowed.
                var (path, open) = (Tuple<string, bool>)e.UserState;
                LocalPath = path;
                _toOpenFile = open;
                File.WriteAllBytes(LocalPath, e.Result);
                OpenFile();
            }
            catch (Exception)
            {
            }
        }

        private void StartDownload(string url)
        {
            var client = new WebClient();
            client.DownloadDataCompleted += WebClient_DownloadDataCompleted;
            // The tuple captures LocalPath and _toOpenFile now, so a later call that changes them
            // does not redirect this download.
            client.DownloadDataAsync(new Uri(url), Tuple.Create(LocalPath, _toOpenFile));
        }

        public string Download(string url,string filename)
        {
            lock (_downLoadLock)
            {
                // Colons are replaced: a:b.pdf becomes a_b.pdf.
                filename = filename.Replace(':', '_');
                LocalPath = CombineWithinFolder(Platform.GetApplicationPath(), filename);
                
                // An existing file is returned without a download, and Download never opens it.
                if (!File.Exists(LocalPath)) 
                    StartDownload(url);
                return LocalPath;
            }
            
        }

        public string DownloadAndOpen(string url, string filename)
        {
            _toOpenFile = true;
            filename = filename.Replace(':', '_');
            LocalPath = CombineWithinFolder(Platform.GetDownloadFolderPath(), filename);
            if (!File.Exists(LocalPath))
            {
                StartDownload(url);
            }
            else
            {
                // An existing file is opened at once, with no download.
                OpenFile();
            }
            return LocalPath;
        }

        public string DownloadAndOpen(string url, string filename, bool overwrite)
        {
            _toOpenFile = true;
            filename = filename.Replace(':', '_');
            LocalPath = CombineWithinFolder(Platform.GetDownloadFolderPath(), filename);
            // The non-short-circuit | evaluates both sides; with overwrite true the file is
            // downloaded again even when it exists.
            if (!File.Exists(LocalPath) | overwrite)
            {
                StartDownload(url);
            }
            else
            {
                OpenFile();
            }
            return LocalPath;
        }

        private static string CombineWithinFolder(string folder, string filename)
        {
            // Both paths are made absolute so that .. segments are resolved before the comparison:
            // folder /data with name ../x gives /x, which lacks the /data/ prefix and throws.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            var fullPath = Path.GetFullPath(Path.Combine(basePath, filename));
            var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? basePath
                : basePath + Path.DirectorySeparatorChar;
            // A prefix ending in a separator keeps a sibling such as /data2 from passing as part
            // of /data.
            if (!fullPath.StartsWith(prefix, StringComparison.Ordinal))
            {
                throw new UnauthorizedAccessException($"File name '{filename}' points outside of the target folder.");
            }
            // The returned path is built from the folder as given, not from its absolute form.
            return Path.Combine(folder, filename);
        }

        private void OpenFile()
        {
            try
            {
                
                if (_toOpenFile)
                {
                    FileService.OpenFile(LocalPath);
                }
            }
            catch (Exception)
            { 
                return;
            }
            finally
            {
                // The flag is cleared after every attempt, whether the open succeeded or not.
                _toOpenFile = false;
            }
        }
    }
}
