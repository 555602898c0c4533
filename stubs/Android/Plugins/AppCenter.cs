// Stand-in for App Center (Microsoft.AppCenter, .Analytics, .Crashes): started with an app secret it keeps
// the events and errors the app reports on the phone (nothing leaves the machine); unstarted it drops them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly List<Type> Started = new List<Type>();

        public static bool Configured { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            if (string.IsNullOrWhiteSpace(appSecret) || Configured)
                return;
            Configured = true;
            lock (Started)
                Started.AddRange(services);
        }

        internal static bool IsStarted(Type service)
        {
            lock (Started)
                return Started.Contains(service);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static List<(string Name, IDictionary<string, string> Properties)> Events { get; } =
            new List<(string, IDictionary<string, string>)>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.IsStarted(typeof(Analytics)) || string.IsNullOrEmpty(name))
                return;
            lock (Events)
                Events.Add((name, properties?.ToDictionary(p => p.Key, p => p.Value)));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
        public string FileName { get; private set; }
        public string Text { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) =>
            new ErrorAttachmentLog { Text = text, FileName = fileName };
    }

    public static class Crashes
    {
        public static List<(Exception Error, IDictionary<string, string> Properties)> Errors { get; } =
            new List<(Exception, IDictionary<string, string>)>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            if (!AppCenter.IsStarted(typeof(Crashes)) || exception == null)
                return;
            // Attachments are dropped here; App Center sends them with the error.
            lock (Errors)
                Errors.Add((exception, properties?.ToDictionary(p => p.Key, p => p.Value)));
        }
    }
}
