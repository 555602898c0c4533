// Stand-in for Mono.Android's Android.Content.Context: system services, package, starting activities and
// services, broadcasts; each request goes to the phone stand-in.
using System;
using Android.Content.PM;
using Android.Content.Res;
using Android.StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string LocationService = "location";
        public const string LayoutInflaterService = "layout_inflater";
        public const string ConnectivityService = "connectivity";
        public const string BatteryService = "batterymanager";

        public virtual Java.Lang.Object GetSystemService(string name) => Phone.GetSystemService(name, this);

        public virtual string PackageName => Phone.PackageName;
        public virtual PackageManager PackageManager { get; } = new PackageManager();
        public virtual Resources Resources { get; } = new Resources();
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual void StartActivity(Intent intent) => Phone.StartActivity(this, intent);
        public virtual void SendBroadcast(Intent intent) => Phone.SendBroadcast(intent);
        public virtual ComponentName StartService(Intent service) => Phone.StartService(this, service, false);
        public virtual ComponentName StartForegroundService(Intent service) => Phone.StartService(this, service, true);
        public virtual bool StopService(Intent service) => service.Component?.Type != null && Phone.StopService(service.Component.Type);

        /// <summary>
        /// Always null in this stub; Android returns the first sticky broadcast that matches the
        /// filter, such as the battery status.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Phone.Register(receiver, filter, this);
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Phone.Unregister(receiver);
    }

    /// <summary>
    /// An empty class in this stub, unlike Android's resolver, which queries and changes content
    /// providers.
    /// </summary>
    public class ContentResolver : Java.Lang.Object { }

    /// <summary>Names a component; the stand-in keeps the .NET type of an app component.</summary>
    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string package, string className)
        {
            PackageName = package;
            ClassName = className;
        }

        public ComponentName(Context context, Type type) : this(context.PackageName, type.FullName)
        {
            Type = type;
        }

        public string PackageName { get; }
        public string ClassName { get; }
        public Type Type { get; }

        public override string ToString() => PackageName + "/" + ClassName;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly System.Collections.Generic.List<string> _actions = new System.Collections.Generic.List<string>();

        public IntentFilter() { }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action) => _actions.Add(action);

        internal bool Matches(string action) => action != null && _actions.Contains(action);
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public interface IDialogInterface
    {
        void Cancel();
        void Dismiss();
    }

    public interface IDialogInterfaceOnDismissListener
    {
        void OnDismiss(IDialogInterface dialog);
    }
}
