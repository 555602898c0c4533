// Stand-in for Plugin.Permissions' Android implementation: keeps the answers the activity hands it.
using System.Collections.Generic;
using Android.Content.PM;

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        readonly Dictionary<string, Permission> _results = new Dictionary<string, Permission>();

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>The last answer for each permission.</summary>
        public IReadOnlyDictionary<string, Permission> Results => _results;

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            for (var i = 0; i < permissions.Length && i < grantResults.Length; i++)
                _results[permissions[i]] = grantResults[i];
        }
    }
}
