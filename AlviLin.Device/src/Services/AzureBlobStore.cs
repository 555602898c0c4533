/*
 * Wraps an Azure Storage blob container for uploading, downloading, deleting and listing files
 * grouped under a per-portal virtual folder. A caller connects first, either with the values given
 * to the constructor or with explicit ones. Connecting parses the account connection string,
 * creates the container if it is missing, opens it to anonymous blob reads and keeps it in
 * Container. Every file operation checks IsConnected and throws until that has happened. Blob
 * names are built as portal/filename, and the upload methods add a .type extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AlviLin.Device.Foundation;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.RetryPolicies;

namespace AlviLin.Device.Services
{
    public class AzureBlobStore : IDisposable
    {
        private readonly string _conString;
        private readonly string _containerName;
        public IAlviLinSettings Settings { get; set; }
        private CloudBlobContainer Container { get; set; }
        /// <summary>
        /// True once a Connect call has stored a container reference; it does not check that the
        /// storage service is reachable.
        /// </summary>
        public bool IsConnected => Container != null;

        public AzureBlobStore()
        {
        }

        /// <summary>
        /// Settings must be supplied here or through the property before connecting, because
        /// ConnectToContainer reads Settings.OptimizeUpload.
        /// </summary>
        public AzureBlobStore(string conString, string containerName, IAlviLinSettings settings)
        {
            _conString = conString;
            _containerName = containerName;
            this.Settings = settings;
        }

        /// <summary>
        /// Connects with explicit values and replaces any container stored earlier, so later file
        /// operations use this one.
        /// </summary>
        public async Task<CloudBlobContainer> Connect(string conString, string containerName)
        {
            var client = await ConnectToAccount(conString);
            return await ConnectToContainer(containerName, client);
        }

        /// <summary>
        /// Reuses the stored container when one is present, so only the first call contacts the
        /// service.
        /// </summary>
        public async Task<CloudBlobContainer> Connect()
        {
            if (this.Container == null)
            {
                var client = await ConnectToAccount(_conString);
                return await ConnectToContainer(_containerName, client);
            }

            return this.Container;
        }

        private Task<CloudBlobClient> ConnectToAccount(string conString)
        {
            return Task.Run(() =>
            {
                var storageAccount = CloudStorageAccount.Parse(conString);
                return storageAccount.CreateCloudBlobClient();
            });
        }

        private async Task<CloudBlobContainer> ConnectToContainer(string name, CloudBlobClient client)
        {
            // Used only when OptimizeUpload is set: up to 8 parallel threads per operation, no MD5
            // hash stored or checked, and exponential retries with a two-second back-off base, up
            // to 3 attempts.
            var storageOptions = new BlobRequestOptions
            {
                ParallelOperationThreadCount = 8,
                DisableContentMD5Validation = true,
                StoreBlobContentMD5 = false,
                RetryPolicy = new ExponentialRetry(TimeSpan.FromSeconds(2), 3)
            };
            // Azure container names must be lowercase, so a name such as Portal becomes portal.
            this.Container = client.GetContainerReference(name.ToLower());
            if (Settings.OptimizeUpload)
                await Container.CreateIfNotExistsAsync(storageOptions, null);
            else
                await Container.CreateIfNotExistsAsync();
            // Runs on every connect and lets anyone read individual blobs by URL, without letting
            // them list the container.
            await Container.SetPermissionsAsync(new BlobContainerPermissions { PublicAccess = BlobContainerPublicAccessType.Blob });
            return Container;
        }

        public async Task<Stream> GetFilestream(string portal, string filename)
        {
            if (!IsConnected)
                throw new Exception("Connect to container first");
            // No extension is appended here, so a file uploaded with portal p, filename a and type
            // jpg must be read back with filename a.jpg.
            var blobAddress = $"{portal}/{filename}";
            var blockBlob = Container.GetBlobReference(blobAddress);
            // The whole blob is buffered in memory, then rewound so the caller reads from the
            // first byte.
            var ms = new MemoryStream();
            await blockBlob.DownloadToStreamAsync(ms);
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }

        public async Task<CloudBlockBlob> UploadFilestream(string portal, string filename, string type, Stream s)
        {
            if (!IsConnected)
                throw new Exception("Connect to container first");
            var blobAddress = $"{portal}/{filename}.{type}";
            var blob = Container.GetBlockBlobReference(blobAddress);               
            await blob.UploadFromStreamAsync(s);
            return blob;
        }

        public async Task<CloudBlockBlob> UploadByteArray(string portal, string filename, string type, byte[] bytes)
        {
            if (!IsConnected)
                throw new Exception("Connect to container first");
            var blobAddress = $"{portal}/{filename}.{type}";
            var blob = Container.GetBlockBlobReference(blobAddress);
            await blob.UploadFromByteArrayAsync(bytes, 0, bytes.Length);
            return blob;
        }

        /// <summary>
        /// The text comes before the type here, unlike in the other upload methods.
        /// </summary>
        public async Task<CloudBlockBlob> UploadTextData(string portal, string filename, string data, string type)
        {
            if (!IsConnected)
                throw new Exception("Connect to container first");
            var blobAddress = $"{portal}/{filename}.{type}";
            var blob = Container.GetBlockBlobReference(blobAddress);
            await blob.UploadTextAsync(data);
            return blob;
        }

        public async Task<bool> DeleteFile(string portal, string filename)
        {
            if (!IsConnected)
                throw new Exception("Connect to container first");
            var blobAddress = $"{portal}/{filename}";
            var blob = Container.GetBlobReference(blobAddress);
            // Returns false when no blob existed at that address.
            return await blob.DeleteIfExistsAsync();
        }

        public async Task<IEnumerable<IListBlobItem>> ListFiles(string portal = null)
        {
            if (!IsConnected)
                throw new Exception("Connect to container first");
            var fileList = new List<IListBlobItem>();
            BlobContinuationToken continuationToken = null;
            // Results arrive in pages; the loop follows each continuation token until the service
            // returns none, collecting every page.
            do
            {
                // Without a portal the container root is listed hierarchically, so virtual folders
                // come back as directory items rather than as the blobs inside them.
                var directory =
                    string.IsNullOrEmpty(portal) ?
                    await Container.ListBlobsSegmentedAsync(null, continuationToken) :
                    await Container.GetDirectoryReference(portal).ListBlobsSegmentedAsync(continuationToken) ;

                continuationToken = directory.ContinuationToken;
                fileList.AddRange(directory.Results);
                continuationToken = directory.ContinuationToken;
            } while (continuationToken != null);
            return fileList;
        }

        public void Dispose()
        {
        }
    }
}
