/*
 * Uploads a local file to the job attachments container in Azure blob storage and returns the URI
 * of the new blob. Each upload first checks that the device is online and offline work is off, and
 * throws if not. It then opens a blob store, connects, and stores the file under
 * portal/jobId/jobTaskId, followed by Photos for images or Files for other files. Images are
 * streamed from the open file, while other files are read fully into memory first.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.Logging;
using GoogleApi.Entities.Maps.Common;

namespace AlviLin.Device.Services
{
    public class FileUploadService : IFileUploadService
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly INLogger _logger;
        private readonly IDeviceInfoService _deviceService;
        private readonly IAlviLinSettings _settings;

        public FileUploadService(IAuthenticationService authenticationService, IAlviLinLoggingService logger,IDeviceInfoService deviceService, IAlviLinSettings settings)
        {
            _authenticationService = authenticationService;
            _logger = logger.GetLogger(GetType());
            _deviceService = deviceService;
            _settings = settings;
        }
        /// <summary>
        /// Copies the stream from its current position to the end into a new byte array.
        /// </summary>
        public static byte[] ReadStream(FileStream input)
        {
            using (var ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private bool IsOnline()
        {
            // Online needs a connection that meets the fast-mobile setting and needs WorkOffline
            // to be false.
            return _deviceService.IsOnline(_settings.RequireFastMobileConnection) && !_settings.WorkOffline;
        }

        public async Task<string> UploadImage(string file, string jobId, string jobTaskId)
        {
            if (!IsOnline())
            {
                throw new Exception("Unable to connect to internet");
            }
            using (FileStream fileStream = File.OpenRead(file))
            {
                // The name is the text after the last separator and the extension the text after
                // the last dot: /tmp/a.b.jpg gives a.b.jpg and jpg.
                var fileName = file.Substring(file.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                var ext = fileName.Substring(fileName.LastIndexOf('.')+1);

                using (var blobStore = new AzureBlobStore(_settings.AzureImageStore, _settings.JobAttachmentsContainer, _settings))
                {
                    await blobStore.Connect();
                    // The base name is made by removing every occurrence of .ext, so a.jpg.jpg
                    // becomes a.
                    var blob = await blobStore.UploadFilestream($"{_settings.Portal}/{jobId}/{jobTaskId}/Photos",
                        fileName.Replace("."+ext,""), ext, fileStream);
                    return blob.Uri.ToString();
                }
            }
        }

        public async Task<string> UploadFile(string jobId, string jobTaskId, string file)
        {
            if (!IsOnline())
            {
                throw new Exception("Unable to connect to internet");
            }
            using (FileStream fileStream = File.OpenRead(file))
            {
                var fileName = file.Substring(file.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                var ext = fileName.Substring(fileName.LastIndexOf('.') + 1);

                using (var blobStore = new AzureBlobStore(_settings.AzureImageStore, _settings.JobAttachmentsContainer, _settings))
                {
                    await blobStore.Connect();
                    // The stream has just been opened, so the array holds the whole file.
                    byte[] fileArray = ReadStream(fileStream);
                    var blob = await blobStore.UploadByteArray($"{_settings.Portal}/{jobId}/{jobTaskId}/Files", 
                        fileName.Replace("." + ext, ""), ext, fileArray);
                    return blob.Uri.ToString();
                }
            }
            


        }
    }
}
