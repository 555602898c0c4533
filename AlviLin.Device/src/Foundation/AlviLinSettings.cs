/*
 * Stores the app's configuration as named entries in the Plugin.Settings store, with each property
 * reading its entry under the property's own name and falling back to a default when the entry is
 * absent; the password alone goes to Xamarin.Essentials SecureStorage. Writing Portal also
 * switches the server host, protocol, image store connection string and Debi endpoint together,
 * and reading Portal brings the image store back into line with it. Changing UserName resets the
 * sync timestamps. The static helpers turn string dictionaries, such as camera settings, into
 * typed values, with fallbacks for missing or unreadable input.
 */
using System.Collections.Generic;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;

namespace AlviLin.Device.Foundation
{
    public class AlviLinSettings : IAlviLinSettings
    {
        /// <summary>
        /// Resolves CrossSettings.Current on every access instead of holding a reference, so each
        /// property reads and writes the current store directly and the class keeps no values of
        /// its own.
        /// </summary>
        private ISettings AppSettings => CrossSettings.Current;

        public string Portal
        {
            get
            {
                // With no stored entry, the portal is "fieldworks", which the branches below treat
                // as production.
                var portal = AppSettings.GetValueOrDefault(nameof(Portal), "fieldworks");
                // Reading the portal can also write: the image store is moved to the dev or prod
                // string to match. Only the two built-in strings are swapped, so any other
                // connection string stored in AzureImageStore is left alone.
                if (portal.Equals("demo", System.StringComparison.OrdinalIgnoreCase)
                    || portal.Equals("staging", System.StringComparison.OrdinalIgnoreCase))
                {
                    if (AzureImageStore == _prodImageStore)
                    {
                        AzureImageStore = _devImageStore;
                    }
                }
                else
                {
                    if (AzureImageStore == _devImageStore)
                    {
                        AzureImageStore = _prodImageStore;
                    }
                }
                return portal;
            }
            set
            {
                // Null, empty or whitespace-only input becomes "fieldworks" and so takes the
                // production branch.
                if (string.IsNullOrWhiteSpace(value)) value = "fieldworks";
                // The match ignores case, so "Staging", "DEMO" or "demo" all land here.
                if (value.Equals("demo", System.StringComparison.OrdinalIgnoreCase)
                    || value.Equals("staging", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Both names are stored as "demo", so a later read returns "demo" even when
                    // "staging" was set.
                    value = "demo";
                    Environment = "api.portal-dev.example";
                    // As in the getter, only the built-in prod string is replaced, so a custom
                    // store string survives a portal change.
                    if (AzureImageStore == _prodImageStore) AzureImageStore = _devImageStore;
                    DebiEndpoint = _debiDevEndpoint;
                }
                else
                {
                    // Only this branch writes ApiProtocol; the demo branch leaves ApiProtocol at
                    // whatever value it already holds.
                    ApiProtocol = "https";
                    // Every name other than demo or staging is treated as production, for example
                    // "acme", which is still stored as given on the last line.
                    Environment = "portal.example";
                    if (AzureImageStore == _devImageStore) AzureImageStore = _prodImageStore;
                    DebiEndpoint = _debiProdEndpoint;
                }

                // The portal name is written after the host, image store and endpoint it depends
                // on have already been updated.
                AppSettings.AddOrUpdateValue(nameof(Portal), value);
            }
        }

        public string UserName
        {
            // Values are stored trimmed by the setter, so the value read back never has leading or
            // trailing spaces.
            get => AppSettings.GetValueOrDefault(nameof(UserName), string.Empty);
            set
            {
                // Compares the trimmed new value with the stored name, ignoring case. For example,
                // stored "user1" and new " User1 " count as the same user: the sync markers stay
                // and "User1" is stored. A change to "user2" clears them.
                if (!(value ?? "").Trim().Equals(UserName ?? "", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Each marker is set back to its own getter default: these three to
                    // DateTime.MinValue in round-trip form ("0001-01-01T00:00:00.0000000"), and
                    // the rest to null. The next sync for the new user then starts from the same
                    // state as a fresh install.
                    LastWorkflowSync = System.DateTime.MinValue.ToString("o");
                    LastWorkflowItemSync = System.DateTime.MinValue.ToString("o");
                    LastJobItemSync = null;
                    LastJobTaskItemSync = System.DateTime.MinValue.ToString("o");
                    LastJobAssetSync = null;
                    LastJobSync = null;
                    LastLocationSync = null;
                    LastContactSync = null;
                    LastAttributeSync = null;
                    LastJobNoteSync = null;
                    LastJobAssetAttributeSync = null;
                }
                AppSettings.AddOrUpdateValue(nameof(UserName), (value ?? "").Trim());
            }
        }
        
        /// <summary>
        /// Kept in the platform's secure storage, encrypted, rather than in the plain preferences.
        /// </summary>
        public string Password
        {
            // Blocks the calling thread until the secure-store read finishes; a missing entry
            // (null) is returned as an empty string.
            get => SecureStorage.GetAsync(nameof(Password)).Result ?? string.Empty;
            set
            {
                // A copy that an earlier version kept in the preferences is removed.
                AppSettings.AddOrUpdateValue(nameof(Password), null);
                // Waits for the write to finish so that a read straight after the set sees the new
                // value; null is stored as an empty string.
                SecureStorage.SetAsync(nameof(Password), value ?? string.Empty).Wait();
            }
        }

        public bool RememberPassword
        {
            get => AppSettings.GetValueOrDefault(nameof(RememberPassword), true);
            set => AppSettings.AddOrUpdateValue(nameof(RememberPassword), value);
        }

        public bool LocationPermissions
        {
            get => AppSettings.GetValueOrDefault(nameof(LocationPermissions), true);
            set => AppSettings.AddOrUpdateValue(nameof(LocationPermissions), value);
        }

        public bool EnableSqlUpdates
        {
            get => AppSettings.GetValueOrDefault(nameof(EnableSqlUpdates), true);
            set => AppSettings.AddOrUpdateValue(nameof(EnableSqlUpdates), value);
        }

        public bool AssistSendSms
        {
            get => AppSettings.GetValueOrDefault(nameof(AssistSendSms), false);
            set => AppSettings.AddOrUpdateValue(nameof(AssistSendSms), value);
        }

        public string Environment
        {
            // The default matches the production host that the Portal setter writes, so an unset
            // install and "fieldworks" point to the same server.
            get => AppSettings.GetValueOrDefault(nameof(Environment), "portal.example");
            set => AppSettings.AddOrUpdateValue(nameof(Environment), value);
        }

        public string ApiProtocol
        {
            get => AppSettings.GetValueOrDefault(nameof(ApiProtocol), "https");
            set => AppSettings.AddOrUpdateValue(nameof(ApiProtocol), value);
        }

        /// <summary>
        /// Default container name, returned by JobAttachmentsContainer until another value is
        /// stored.
        /// </summary>
        private readonly string _jobAttachmentsContainer = "job-attachments";
        private readonly string _prodImageStore = @"DefaultEndpointsProtocol=https;AccountName=imagestore;AccountKey=YOUR_PROD_ACCOUNT_KEY;EndpointSuffix=core.windows.net";
        private readonly string _devImageStore = "DefaultEndpointsProtocol=http;AccountName=devimagestore;AccountKey=YOUR_DEV_ACCOUNT_KEY;";
        public string AzureImageStore
        {
            // Defaults to the prod store, consistent with the default "fieldworks" portal; the
            // Portal getter and setter switch this entry between the two built-in strings.
            get => AppSettings.GetValueOrDefault(nameof(AzureImageStore), _prodImageStore);
            set => AppSettings.AddOrUpdateValue(nameof(AzureImageStore), value);
        }

        public string JobAttachmentsContainer
        {
            get => AppSettings.GetValueOrDefault(nameof(JobAttachmentsContainer), _jobAttachmentsContainer);
            set => AppSettings.AddOrUpdateValue(nameof(JobAttachmentsContainer), value);
        }

        public string GoogleMapDirectionsApiUrl
        {
            get => AppSettings.GetValueOrDefault(nameof(GoogleMapDirectionsApiUrl), "https://maps.googleapis.com/maps/api/directions/");
            set => AppSettings.AddOrUpdateValue(nameof(GoogleMapDirectionsApiUrl), value);
        }

        public bool WorkOffline
        {
            get => AppSettings.GetValueOrDefault(nameof(WorkOffline), false);
            set => AppSettings.AddOrUpdateValue(nameof(WorkOffline), value);
        }

        public bool EnableTrace
        {
            get => AppSettings.GetValueOrDefault(nameof(EnableTrace), false);
            set => AppSettings.AddOrUpdateValue(nameof(EnableTrace), value);
        }

        public int SyncInterval
        {
            get => AppSettings.GetValueOrDefault(nameof(SyncInterval), 10);
            set => AppSettings.AddOrUpdateValue(nameof(SyncInterval), value);
        }

        public string AuthToken
        {
            get => AppSettings.GetValueOrDefault(nameof(AuthToken), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(AuthToken), value);
        }

        public int LocationRefreshInterval
        {
            get => AppSettings.GetValueOrDefault(nameof(LocationRefreshInterval), 60);
            set => AppSettings.AddOrUpdateValue(nameof(LocationRefreshInterval), value);
        }

        private readonly string _debiDevEndpoint = "http://debi-bot.portal-dev.example:8080/bestjob";
        private readonly string _debiProdEndpoint = "http://debi-bot.portal.example:8080/bestjob";
        public string DebiEndpoint
        {
            // Defaults to the prod endpoint; the Portal setter overwrites it with the dev or prod
            // value on each portal change.
            get => AppSettings.GetValueOrDefault(nameof(DebiEndpoint), _debiProdEndpoint);
            set => AppSettings.AddOrUpdateValue(nameof(DebiEndpoint), value);
        }

        public bool EnableDebi
        {
            get => AppSettings.GetValueOrDefault(nameof(EnableDebi), false);
            set => AppSettings.AddOrUpdateValue(nameof(EnableDebi), value);
        }

        public string FakeGps
        {
            get => AppSettings.GetValueOrDefault(nameof(FakeGps), (string)null);
            set => AppSettings.AddOrUpdateValue(nameof(FakeGps), value);
        }

        public string JobGroup
        {
            get => AppSettings.GetValueOrDefault(nameof(JobGroup), (string)null);
            set => AppSettings.AddOrUpdateValue(nameof(JobGroup), value);
        }

        public string JobSort
        {
            get => AppSettings.GetValueOrDefault(nameof(JobSort), (string)null);
            set => AppSettings.AddOrUpdateValue(nameof(JobSort), value);
        }

        public bool DoSyncActiveWorkflow
        {
            get => AppSettings.GetValueOrDefault(nameof(DoSyncActiveWorkflow), false);
            set => AppSettings.AddOrUpdateValue(nameof(DoSyncActiveWorkflow), value);
        }

        public string LastWorkflowSync
        {
            get => AppSettings.GetValueOrDefault(nameof(LastWorkflowSync), System.DateTime.MinValue.ToString("o"));
            set => AppSettings.AddOrUpdateValue(nameof(LastWorkflowSync), value);
        }

        public string LastWorkflowItemSync
        {
            get => AppSettings.GetValueOrDefault(nameof(LastWorkflowItemSync), System.DateTime.MinValue.ToString("o"));
            set => AppSettings.AddOrUpdateValue(nameof(LastWorkflowItemSync), value);
        }

        public string LastJobItemSync
        {
            // Unlike LastWorkflowSync and LastJobTaskItemSync, this marker and the other
            // null-defaulted ones start as null rather than a MinValue timestamp; the UserName
            // setter keeps the same split when it resets them.
            get => AppSettings.GetValueOrDefault(nameof(LastJobItemSync), (string)null);
            set => AppSettings.AddOrUpdateValue(nameof(LastJobItemSync), value);
        }

        public string LastJobTaskItemSync
        {
            get => AppSettings.GetValueOrDefault(nameof(LastJobTaskItemSync), System.DateTime.MinValue.ToString("o"));
            set => AppSettings.AddOrUpdateValue(nameof(LastJobTaskItemSync), value);
        }

        public string LastJobAssetSync
        {
            get => AppSettings.GetValueOrDefault(nameof(LastJobAssetSync), (string)null);
            set => AppSettings.AddOrUpdateValue(nameof(LastJobAssetSync), value);
        }

        public string LastJobSync
        {
            get => AppSettings.GetValueOrDefault(nameof(LastJobSync), (string)null);
            set => AppSettings.AddOrUpdateValue(nameof(LastJobSync), value);
        }

        public string LastLocationSync
        {
            get => AppSettings.GetValueOrDefault(nameof(LastLocationSync), (string)null);
            set => AppSettings.AddOrUpdateValue(nameof(LastLocationSync), value);
        }

        public string LastContactSync
        {
            get => AppSettings.GetValueOrDefault(nameof(LastContactSync), (string)null);
            set => AppSettings.AddOrUpdateValue(nameof(LastContactSync), value);
        }

        public string LastAttributeSync
        {
            get => AppSettings.GetValueOrDefault(nameof(LastAttributeSync), (string)null);
            set => AppSettings.AddOrUpdateValue(nameof(LastAttributeSync), value);
        }

        public string LastJobNoteSync
        {
            get => AppSettings.GetValueOrDefault(nameof(LastJobNoteSync), (string)null);
            set => AppSettings.AddOrUpdateValue(nameof(LastJobNoteSync), value);
        }

        public string LastJobAssetAttributeSync
        {
            get => AppSettings.GetValueOrDefault(nameof(LastJobAssetAttributeSync), (string)null);
            set => AppSettings.AddOrUpdateValue(nameof(LastJobAssetAttributeSync), value);
        }

        /// <summary>
        /// Media ids whose attachment is not yet held remotely, kept as a comma-separated list.
        /// </summary>
        public string PendingRemoteUploads
        {
            get => AppSettings.GetValueOrDefault(nameof(PendingRemoteUploads), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(PendingRemoteUploads), value);
        }

        public System.Threading.Tasks.Task AddPendingRemoteUploadAsync(System.Guid mediaId)
        {
            // Empty pieces are dropped, so an empty setting or stray commas such as ",a,,b," give
            // just the ids "a" and "b". The HashSet compares ordinally and is case-sensitive.
            var pending = new HashSet<string>(PendingRemoteUploads.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
            // Writes back only when the id is new, so adding an id twice leaves the stored list
            // unchanged. HashSet order is not guaranteed, so the rewritten list may not keep the
            // original order.
            if (pending.Add(mediaId.ToString()))
                PendingRemoteUploads = string.Join(",", pending);
            // All the work above is done synchronously; the returned task is already complete.
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public int HttpTimeout
        {
            get => AppSettings.GetValueOrDefault(nameof(HttpTimeout), 3);
            set => AppSettings.AddOrUpdateValue(nameof(HttpTimeout), value);
        }

        public bool EnableBatchTaskSync
        {
            get => AppSettings.GetValueOrDefault(nameof(EnableBatchTaskSync), true);
            set => AppSettings.AddOrUpdateValue(nameof(EnableBatchTaskSync), value);
        }

        public bool RequireFastMobileConnection
        {
            get => AppSettings.GetValueOrDefault(nameof(RequireFastMobileConnection), false);
            set => AppSettings.AddOrUpdateValue(nameof(RequireFastMobileConnection), value);
        }

        public bool OptimizeUpload
        {
            get => AppSettings.GetValueOrDefault(nameof(OptimizeUpload), true);
            set => AppSettings.AddOrUpdateValue(nameof(OptimizeUpload), value);
        }

        public int CompressionQuality
        {
            get
            {
                var compression = AppSettings.GetValueOrDefault(nameof(CompressionQuality), 1);
                // Stored values above 2 are read back as 1, so values from this getter are at most
                // 2, the top of the 0–2 range that GetCompressionValue produces; negative stored
                // values pass through unchanged.
                if (compression > 2)
                {
                    compression = 1;
                }

                return compression;
            }
            set => AppSettings.AddOrUpdateValue(nameof(CompressionQuality), value);
        }

        public int PhotoSize
        {
            // The default 3 is the same value GetPhotoSizeValue returns when the camera settings
            // name no recognised size.
            get => AppSettings.GetValueOrDefault(nameof(PhotoSize), 3);
            set => AppSettings.AddOrUpdateValue(nameof(PhotoSize), value);
        }

        public bool SaveToAlbum
        {
            get => AppSettings.GetValueOrDefault(nameof(SaveToAlbum), false);
            set => AppSettings.AddOrUpdateValue(nameof(SaveToAlbum), value);
        }

        public bool SyncTaskOnly
        {
            get => AppSettings.GetValueOrDefault(nameof(SyncTaskOnly), false);
            set => AppSettings.AddOrUpdateValue(nameof(SyncTaskOnly), value);
        }

        public string CurrentView
        {
            get => AppSettings.GetValueOrDefault(nameof(CurrentView), (string)null);
            set => AppSettings.AddOrUpdateValue(nameof(CurrentView), value);
        }

        public string CurrentProfile
        {
            get => AppSettings.GetValueOrDefault(nameof(CurrentProfile), (string)null);
            set => AppSettings.AddOrUpdateValue(nameof(CurrentProfile), value);
        }
        
        public string UserImageUrl
        {
            get => AppSettings.GetValueOrDefault(nameof(UserImageUrl), "profile_generic.png");
            set
            {
                // Null or empty input is replaced with the getter's default file name, so an empty
                // value is never stored; whitespace-only text is stored as given.
                if (string.IsNullOrEmpty(value))
                {
                    value = "profile_generic.png";
                }
                
                AppSettings.AddOrUpdateValue(nameof(UserImageUrl), value);
            }
        }

        public string PortalImageUrl
        {
            get => AppSettings.GetValueOrDefault(nameof(PortalImageUrl), "alvilin.png");
            set
            {
                // Same rule as UserImageUrl: null or empty input falls back to the getter's
                // default image name.
                if (string.IsNullOrEmpty(value))
                {
                    value = "alvilin.png";
                }
                
                AppSettings.AddOrUpdateValue(nameof(PortalImageUrl), value);
            }
        }

        public int PurgeActivityDays
        {
            get => AppSettings.GetValueOrDefault(nameof(PurgeActivityDays), 14);
            set => AppSettings.AddOrUpdateValue(nameof(PurgeActivityDays), value);
        }
        
        public int PurgeInactiveJobsDays
        {
            get => AppSettings.GetValueOrDefault(nameof(PurgeInactiveJobsDays), 7);
            set => AppSettings.AddOrUpdateValue(nameof(PurgeInactiveJobsDays), value);
        }

        public string ApiVersion 
        { 
            get => AppSettings.GetValueOrDefault(nameof(ApiVersion), "");
            set => AppSettings.AddOrUpdateValue(nameof(ApiVersion), value);
        }

        public string LastPurgeJobDate
        {
            get => AppSettings.GetValueOrDefault(nameof(LastPurgeJobDate), "");    
            set => AppSettings.AddOrUpdateValue(nameof(LastPurgeJobDate), value);
        }

        public int SyncRetryCount
        {
            get => AppSettings.GetValueOrDefault(nameof(SyncRetryCount), 2);
            set => AppSettings.AddOrUpdateValue(nameof(SyncRetryCount), value);
        }

        /// <summary>
        /// Holds three entries, so positions 0 to 2 match the compression levels returned by
        /// GetCompressionValue and by the CompressionQuality getter.
        /// </summary>
        public static int[] PhotoCompression = new[] { 25, 50, 100 };

        /// <summary>
        /// Maps the "photo_compression" entry, ignoring case: "low" gives 0, "high" gives 2, and
        /// anything else, including a missing key or a null value, gives 1.
        /// </summary>
        public static int GetCompressionValue(Dictionary<string, string> cameraSettings)
        {
            var compressionQuality = 1;
            // A missing key leaves photoCompression null, which the null-coalescing checks below
            // treat as no match.
            cameraSettings.TryGetValue("photo_compression", out string photoCompression);
            if ((photoCompression ?? "").Equals("high", System.StringComparison.OrdinalIgnoreCase))
            {
                compressionQuality = 2;
            }
            else if ((photoCompression ?? "").Equals("low", System.StringComparison.OrdinalIgnoreCase))
            {
                compressionQuality = 0;
            }

            return compressionQuality;
        }

        /// <summary>
        /// Maps the "photo_size" entry, ignoring case: "small" or "low" give 0, "medium" gives 1,
        /// "large" or "high" give 2, and anything else, including a missing key, gives 3. The three
        /// groups cannot overlap, so at most one branch changes the value.
        /// </summary>
        public static int GetPhotoSizeValue(Dictionary<string, string> cameraSettings)
        {
            var photoSize = 3;
            cameraSettings.TryGetValue("photo_size", out string photoSizeSetting);
            if ((photoSizeSetting ?? "").Equals("small", System.StringComparison.OrdinalIgnoreCase)
                || (photoSizeSetting ?? "").Equals("low", System.StringComparison.OrdinalIgnoreCase))
            {
                photoSize = 0;
            }
            else if ((photoSizeSetting ?? "").Equals("medium", System.StringComparison.OrdinalIgnoreCase)
                || (photoSizeSetting ?? "").Equals("medium", System.StringComparison.OrdinalIgnoreCase))
            {
                photoSize = 1;
            }
            if ((photoSizeSetting ?? "").Equals("large", System.StringComparison.OrdinalIgnoreCase)
                || (photoSizeSetting ?? "").Equals("high", System.StringComparison.OrdinalIgnoreCase))
            {
                photoSize = 2;
            }

            return photoSize;
        }

        /// <summary>
        /// Any failure falls back to oldValue: a missing key, a null value, text that is not an
        /// integer, or a number outside the int range. For example, "15" gives 15, while "abc" or
        /// "99999999999" give oldValue.
        /// </summary>
        public static int GetIntValue(Dictionary<string, string> settings, string key, int oldValue)
        {
            try
            {
                return int.Parse(settings[key]);
            }
            catch
            {
                return oldValue;
            }
        }
        /// <summary>
        /// Only a missing key (or a failing lookup) falls back to oldValue. A key that is present
        /// with a null value, or with any text other than "true" in any case (for example "yes" or
        /// "1"), gives false.
        /// </summary>
        public static bool GetBooleanValue(Dictionary<string, string> settings, string key, bool oldValue)
        {
            try
            {
                return (settings[key] ?? "").Equals("true", System.StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return oldValue;
            }
        }
        /// <summary>
        /// A missing key gives oldValue, while a present key with a null value gives an empty
        /// string rather than oldValue.
        /// </summary>
        public static string GetStringValue(Dictionary<string, string> settings, string key, string oldValue)
        {
            try
            {
                return settings[key] ?? "";
            }
            catch
            {
                return oldValue;
            }
        }
    }
}
