/*
 * A bindable description of a command's icons, hint, text and checked state for menus or toolbars.
 * The glyph and IsChecked setters raise a change notification on every assignment, even when the
 * value is unchanged. Hint and Text raise none, so they should be set before the item is bound.
 */
using System;
using Xamarin.Forms;
using Prism.Mvvm;
using System.Reflection;

namespace AlviLin.Device.Resources
{
    public class CommandItem : BindableBase
    {
        private string _glyphPath = string.Empty;
        private string _largeGlyphPath = string.Empty;

        public string GlyphPath
        {
            get { return _glyphPath; }
            set
            {
                _glyphPath = value;
                RaisePropertyChanged(nameof(GlyphPath));
            }
        }

        public string LargeGlyphPath
        {
            get { return _largeGlyphPath; }
            set
            {
                _largeGlyphPath = value;
                RaisePropertyChanged(nameof(LargeGlyphPath));
            }
        }

        public string Hint { get; set; } = "There is no hint for this command";
        public string Text { get; set; } = "CommandItem";

        private bool _IsChecked;
        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                _IsChecked = value;
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        public CommandItem() { }

        /// <summary>
        /// Looks up an embedded resource stream by name in the assembly that defines the running
        /// application's type, and returns true when a stream is found. It requires
        /// Application.Current to be set.
        /// </summary>
        private static bool IsResourceExist(string url)
        {
            var uri = new Uri(url, UriKind.Relative);
            var info = Application.Current.GetType().GetTypeInfo();
            var assembly = info.Assembly;
            return assembly.GetManifestResourceStream(url) != null;
        }
    }
}
