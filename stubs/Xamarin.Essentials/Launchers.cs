// Stand-in for Xamarin.Essentials' Android Map, Launcher and Email: each request becomes an Android intent
// started on the phone stand-in's current activity, as the package hands an intent to Android.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Xamarin.Essentials
{
    public class MapLaunchOptions
    {
        public string Name { get; set; }
    }

    public static class Map
    {
        /// <summary>Asks a maps app to show the place: a geo: URI with the place's name as its label.</summary>
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));
            if (options == null)
                throw new ArgumentNullException(nameof(options));
            var lat = location.Latitude.ToString(CultureInfo.InvariantCulture);
            var lng = location.Longitude.ToString(CultureInfo.InvariantCulture);
            var uri = $"geo:{lat},{lng}?q={lat},{lng}";
            if (!string.IsNullOrWhiteSpace(options.Name))
                uri += "(" + Uri.EscapeDataString(options.Name) + ")";
            Device.Start(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)));
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        /// <summary>Opens uri in the app for its scheme; false when the phone has no such app.</summary>
        public static Task<bool> TryOpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri));
            var parsed = new Uri(uri);
            // Whether the scheme can be opened comes from a fixed list in this stub;
            // Xamarin.Essentials instead asks Android's package manager whether any app handles
            // the intent.
            if (!Device.CanView(parsed.Scheme))
                return Task.FromResult(false);
            Device.Start(new Intent(Intent.ActionView, Android.Net.Uri.Parse(parsed.OriginalString)));
            return Task.FromResult(true);
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<string> Cc { get; set; } = new List<string>();
        public List<string> Bcc { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public static class Email
    {
        /// <summary>Hands the message to the mail app: SEND (or SEND_MULTIPLE with attachments) with its extras.</summary>
        public static Task ComposeAsync(EmailMessage message)
        {
            message = message ?? new EmailMessage();
            var attachments = message.Attachments ?? new List<EmailAttachment>();
            foreach (var attachment in attachments)
            {
                if (!File.Exists(attachment.FullPath))
                    throw new FileNotFoundException("The attachment does not exist.", attachment.FullPath);
            }

            var intent = new Intent(attachments.Count > 1 ? Intent.ActionSendMultiple : Intent.ActionSend);
            intent.SetType(attachments.Count > 0 ? "message/rfc822" : "text/plain");
            if (message.To?.Count > 0)
                intent.PutExtra(Intent.ExtraEmail, message.To.ToArray());
            if (message.Cc?.Count > 0)
                intent.PutExtra(Intent.ExtraCc, message.Cc.ToArray());
            if (message.Bcc?.Count > 0)
                intent.PutExtra(Intent.ExtraBcc, message.Bcc.ToArray());
            if (!string.IsNullOrEmpty(message.Subject))
                intent.PutExtra(Intent.ExtraSubject, message.Subject);
            if (!string.IsNullOrEmpty(message.Body))
                intent.PutExtra(Intent.ExtraText, message.Body);
            // Attachments go out as file: URIs in this stub, while Xamarin.Essentials shares them
            // through its FileProvider as content: URIs.
            var uris = attachments.Select(a => (IParcelable)Android.Net.Uri.FromFile(new Java.IO.File(a.FullPath))).ToList();
            if (uris.Count == 1)
                intent.PutExtra(Intent.ExtraStream, uris[0]);
            else if (uris.Count > 1)
                intent.PutParcelableArrayListExtra(Intent.ExtraStream, uris);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            Device.Start(intent);
            return Task.CompletedTask;
        }
    }

    /// <summary>The phone the package talks to.</summary>
    static class Device
    {
        /// <summary>URI schemes the phone's apps (dialer, browser, mail, maps, messages) open.</summary>
        static readonly HashSet<string> Viewable = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "tel", "http", "https", "mailto", "geo", "sms", "file", "content"
        };

        public static bool CanView(string scheme) => Viewable.Contains(scheme);

        public static void Start(Intent intent)
        {
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
            var context = (Context)Phone.CurrentActivity ?? Android.App.Application.Context;
            context.StartActivity(intent);
        }
    }
}
