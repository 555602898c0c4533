// Stand-in for the support library's ContextCompat, ActivityCompat and FileProvider: permission checks and
// requests go to the phone; content URIs are given for files under the app's declared provider.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.StandIn;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) =>
            Phone.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>A content URI for file; the authority must be one the manifest declares.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (!Phone.FileProviderAuthorities.Contains(authority))
                throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
            var root = Phone.ExternalStorageDirectory.TrimEnd('/', '\\');
            var path = file.AbsolutePath;
            var relative = path.StartsWith(root) ? "external" + path.Substring(root.Length).Replace('\\', '/') : "root" + path.Replace('\\', '/');
            return Android.Net.Uri.Parse("content://" + authority + "/" + relative);
        }
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        /// <summary>Asks the user; the answer comes back through the activity's OnRequestPermissionsResult.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            Phone.RequestPermissions(activity, permissions, requestCode);
    }
}
