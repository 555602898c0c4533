// Stand-in for Mono.Android's Android.Views: views with ids and children, the surface view and its holder,
// and the layout inflater, which builds views from the app's layout XML (Phone.Layouts, Phone.Ids).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Widget;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Resources Resources => Context?.Resources;
        public int Id { get; set; } = -1;
        public ViewGroup Parent { get; internal set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        /// <summary>
        /// A lookup for -1 can return a view whose id was never set, since -1 is the default Id
        /// here; Android's findViewById gives null for NO_ID (-1).
        /// </summary>
        public virtual View FindViewById(int id) => Id == id ? this : null;

        /// <summary>Runs action on the main thread.</summary>
        public bool Post(Action action)
        {
            Looper.PostToMain(action);
            return true;
        }

        /// <summary>Places the view; OnLayout hears whether its size or place changed.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            var changed = l != Left || t != Top || r - l != Width || b - t != Height;
            Left = l;
            Top = t;
            Width = r - l;
            Height = b - t;
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => _children[index];

        public void AddView(View child)
        {
            // A child that already has a parent is moved here; Android throws
            // IllegalStateException instead and requires removeView on the old parent first.
            child.Parent?.RemoveView(child);
            _children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            if (_children.Remove(child))
                child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children)
                child.Parent = null;
            _children.Clear();
        }

        public override View FindViewById(int id) =>
            base.FindViewById(id) ?? _children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height);
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public interface ISurfaceHolder
    {
        void AddCallback(ISurfaceHolderCallback callback);
        void RemoveCallback(ISurfaceHolderCallback callback);
    }

    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context)
        {
            Holder = new SurfaceHolder();
        }

        public ISurfaceHolder Holder { get; }

        sealed class SurfaceHolder : ISurfaceHolder
        {
            /// <summary>
            /// Callbacks are only stored and never called; Android calls SurfaceCreated,
            /// SurfaceChanged and SurfaceDestroyed as the surface comes and goes.
            /// </summary>
            readonly List<ISurfaceHolderCallback> _callbacks = new List<ISurfaceHolderCallback>();

            public void AddCallback(ISurfaceHolderCallback callback)
            {
                lock (_callbacks)
                    if (!_callbacks.Contains(callback))
                        _callbacks.Add(callback);
            }

            public void RemoveCallback(ISurfaceHolderCallback callback)
            {
                lock (_callbacks)
                    _callbacks.Remove(callback);
            }
        }
    }

    /// <summary>Builds a view tree from a layout resource of the app.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            if (!Phone.Layouts.TryGetValue(resource, out var file))
                throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
            var view = Build(XDocument.Load(file).Root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        View Build(XElement element)
        {
            var tag = element.Name.LocalName;
            // An unknown tag becomes a FrameLayout or a plain View; Android throws
            // InflateException for a class it cannot load.
            View view = tag.Substring(tag.LastIndexOf('.') + 1) switch
            {
                "SurfaceView" => new SurfaceView(Context),
                "TextView" => new TextView(Context),
                "EditText" => new EditText(Context),
                "Button" => new Button(Context),
                "ImageView" => new ImageView(Context),
                "LinearLayout" => new LinearLayout(Context),
                "RelativeLayout" => new RelativeLayout(Context),
                _ when element.HasElements || tag.EndsWith("Layout") => new FrameLayout(Context),
                _ => new View(Context)
            };

            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
            {
                var name = id.Substring(id.IndexOf('/') + 1);
                if (!Phone.Ids.TryGetValue(name, out var value))
                    throw new InvalidOperationException($"The layout names id '{name}' that the app's Resource.Id lacks.");
                view.Id = value;
            }

            var text = (string)element.Attribute(AndroidNs + "text");
            if (view is TextView textView && text != null && !text.StartsWith("@"))
                textView.Text = text;

            if (view is ViewGroup group)
                foreach (var child in element.Elements())
                    group.AddView(Build(child));
            return view;
        }
    }
}

namespace Android.Content.Res
{
    public partial class Resources
    {
        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}
