/*
 * Defines shared string keys for app-wide messages, and the contract for signing users in and out.
 * Each key's value is exactly its own name. Sender and subscriber must both use the same constant,
 * because a hand-typed string with a different spelling or case would not match. The
 * authentication contract holds the portal, environment, current user and a read-only token. It
 * offers an asynchronous online sign-in, a synchronous credential check that needs no network, and
 * asynchronous calls to reset the database, challenge or renew the token, and save user activity
 * logs.
 */
namespace AlviLin.Device.Foundation
{
    /// <summary>
    /// The members are const, so code that uses them gets their values built in at compile time.
    /// Changing a value here only takes effect in code that is rebuilt.
    /// </summary>
    public struct AlviLinMessaging
    {
        public const string LoginFailed = "LoginFailed";
        public const string LoginSuccess = "LoginSuccess";
        public const string AppStarted = "AppStarted";
        public const string SyncStarted = "SyncStarted";
        public const string SyncCompleted = "SyncCompleted";
        public const string ViewJobDetails = "ViewJobDetails";
        public const string JobListUpdated = "JobListUpdated";
        public const string UpdateSyncMessage = "UpdateSyncMessage";
        public const string UpdateSyncStatus = "UpdateSyncStatus";
        public const string ShowHideDebi = "ShowHideDebi";
        public const string ShowUpdateMessage = "ShowUpdateMessage";
        public const string SelectMenuIndex = "SelectMenuIndex";
        public const string DisplayViewUpdated = "DisplayViewUpdated";
        public const string UserChanged = "UserChanged";
        public const string DeviceProfilesUpdated = "DeviceProfilesUpdated";
    }
}

namespace AlviLin.Device.Interfaces
{
    /// <summary>
    /// Token has only a getter, so callers cannot set it through this interface.
    /// OnlineAuthentication takes the portal as an argument alongside the Portal property.
    /// </summary>
    public interface IAuthenticationService
    {
        string Portal { get; set; }
        string AlviLinEnvironment { get; set; }
        DataDomain.Common.Models.Identity.AlviLinUser CurrentUser { get; set; }
        string Token { get; }

        bool IsLoggedIn();
        System.Threading.Tasks.Task<bool> OnlineAuthentication(string portal, string userName, string password);
        bool VerifyCredentials(string userName, string password);
        void Logout();
        System.Threading.Tasks.Task<bool> ResetDatabase();
        /// <summary>
        /// Without an argument, renew is false. Callers that want the token renewed must pass true.
        /// </summary>
        System.Threading.Tasks.Task<bool> ChallengeToken(bool renew = false);
        System.Threading.Tasks.Task<bool> SaveUserActivities(System.Collections.Generic.ICollection<DataDomain.Common.Models.UserActivityLog> userActivityLogs);
    }
}
