/*
 * Describes the persisted settings the device app reads and writes. These cover sign-in details,
 * service endpoints, feature switches, sync and network tuning numbers, photo options, purge
 * periods, and a set of Last…Sync markers, one per kind of synced data. The markers are plain
 * strings, so whatever writes them and whatever parses them must agree on one format. One member,
 * AddPendingRemoteUploadAsync, is a method that records a media Guid rather than a property. The
 * file also defines the menu positions used for navigation, where None is another name for the
 * value of RefreshProfile.
 */
namespace AlviLin.Device.Foundation
{
    /// <summary>
    /// SyncInterval, HttpTimeout, LocationRefreshInterval and the other int members carry no unit
    /// in their type. A caller must know the unit the stored value is in.
    /// </summary>
    public interface IAlviLinSettings
    {
        string Portal { get; set; }
        string UserName { get; set; }
        string Password { get; set; }
        bool RememberPassword { get; set; }
        bool LocationPermissions { get; set; }
        bool EnableSqlUpdates { get; set; }
        string Environment { get; set; }
        string ApiProtocol { get; set; }
        string AzureImageStore { get; set; }
        string JobAttachmentsContainer { get; set; }
        string GoogleMapDirectionsApiUrl { get; set; }
        bool WorkOffline { get; set; }
        bool EnableTrace { get; set; }
        int SyncInterval { get; set; }
        string AuthToken { get; set; }
        int LocationRefreshInterval { get; set; }
        string DebiEndpoint { get; set; }
        bool EnableDebi { get; set; }
        string FakeGps { get; set; }
        string JobGroup { get; set; }
        string JobSort { get; set; }
        bool DoSyncActiveWorkflow { get; set; }
        string LastWorkflowSync { get; set; }
        string LastWorkflowItemSync { get; set; }
        string LastJobItemSync { get; set; }
        string LastJobTaskItemSync { get; set; }
        string LastJobAssetSync { get; set; }
        string LastJobSync { get; set; }
        string LastLocationSync { get; set; }
        string LastContactSync { get; set; }
        string LastAttributeSync { get; set; }
        string LastJobNoteSync { get; set; }
        string LastJobAssetAttributeSync { get; set; }
        System.Threading.Tasks.Task AddPendingRemoteUploadAsync(System.Guid mediaId);
        int HttpTimeout { get; set; }
        bool EnableBatchTaskSync { get; set; }
        bool RequireFastMobileConnection { get; set; }
        bool OptimizeUpload { get; set; }
        int CompressionQuality { get; set; }
        int PhotoSize { get; set; }
        bool SaveToAlbum { get; set; }
        bool SyncTaskOnly { get; set; }
        string CurrentView { get; set; }
        string CurrentProfile { get; set; }
        string UserImageUrl { get; set; }
        string PortalImageUrl { get; set; }
        int PurgeActivityDays { get; set; }
        string ApiVersion { get; set; }
        int PurgeInactiveJobsDays { get; set; }
        string LastPurgeJobDate { get; set; }
        int SyncRetryCount { get; set; }
    }

    public enum NavigationIndexes
    {
        RefreshProfile = 0,
        /// <summary>
        /// None and RefreshProfile are both 0, so they cannot be told apart at run time. A switch
        /// cannot list both as separate cases, because that would be a duplicate case label.
        /// ToString on either may yield either name.
        /// </summary>
        None = RefreshProfile,
        Jobs = 1,
        Synchronize = 2,
        Settings = 3,
        EnableDebi = 4,
        Login = 5
    }
}
