// The phone's screen as text (no Android type): the page on screen with its visible elements numbered, the
// side menu when open, open popups, dialogs, the camera, and the toasts, intents and crashes since the last
// look. The elements come from the Forms tree the app built (LogicalChildren, list rows from their templates,
// the map's markers from the GoogleMap the project's renderer drew on).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Gms.Maps;
using Android.StandIn;
using SignaturePad.Forms;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using GMap = Xamarin.Forms.GoogleMaps.Map;

namespace AlviLin.AndroidHost
{
    /// <summary>A numbered thing on the screen and what it stands for (an element, a toolbar item, a tab, a marker).</summary>
    public sealed class ScreenItem
    {
        public int Number { get; internal set; }
        public string Kind { get; internal set; }
        public string Text { get; internal set; }
        public object Target { get; internal set; }
        /// <summary>The row or element a tap on this item goes to, when not the item itself.</summary>
        public object Owner { get; internal set; }
        public string Line { get; internal set; }
    }

    public sealed class Screen
    {
        readonly Host _host;
        readonly List<ScreenItem> _items = new List<ScreenItem>();
        readonly StringBuilder _text = new StringBuilder();
        readonly List<Exception> _failures = new List<Exception>();
        int _toasts, _activities, _crashes;

        internal Screen(Host host)
        {
            _host = host;
        }

        /// <summary>A failure on the main thread outside the looper (in a touch or a renderer), shown at the next look.</summary>
        internal void Fail(Exception e) => _failures.Add(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e);

        /// <summary>The numbered items of the last look.</summary>
        public IReadOnlyList<ScreenItem> Items => _items;

        /// <summary>The page the user sees (the side menu's page while it is open).</summary>
        public Page CurrentPage
        {
            get
            {
                var pages = ShownPages();
                var menu = pages.OfType<MasterDetailPage>().FirstOrDefault(m => m.IsPresented);
                return menu != null ? menu.Master : pages.LastOrDefault();
            }
        }

        /// <summary>The pages on screen: the top modal page (or the main page) down to the innermost current page.</summary>
        internal List<Page> ShownPages()
        {
            var pages = new List<Page>();
            var main = _host.App?.MainPage;
            var page = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            while (page != null && !pages.Contains(page))
            {
                pages.Add(page);
                switch (page)
                {
                    case MasterDetailPage md:
                        if (md.IsPresented && md.Master != null)
                            pages.Add(md.Master);
                        page = md.Detail;
                        break;
                    case IPageContainer<Page> container:
                        page = container.CurrentPage;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
            return pages;
        }

        /// <summary>The visible elements on the current page (only an open modal popup's, when one is open).</summary>
        internal IEnumerable<VisualElement> ShownElements()
        {
            var roots = Roots(CurrentPage);
            var result = new List<VisualElement>();
            foreach (var root in roots)
                Collect(root, result);
            return result;
        }

        static List<Element> Roots(Page page)
        {
            if (!(page is ContentPage content) || content.Content == null)
                return new List<Element>();
            var modal = new List<Element>();
            FindModalPopups(content.Content, modal);
            return modal.Count > 0 ? modal : new List<Element> { content.Content };
        }

        static void FindModalPopups(Element e, List<Element> found)
        {
            if (e is VisualElement v && !v.IsVisible)
                return;
            if (e is Layout<View> layout && RadPopup.GetPopup(layout) is RadPopup popup && popup.IsOpen && popup.IsModal && layout.Children.Count > 0)
                found.Add(layout.Children.Last());
            foreach (var child in Children(e))
                FindModalPopups(child, found);
        }

        static void Collect(Element e, List<VisualElement> result)
        {
            if (e is VisualElement v)
            {
                if (!v.IsVisible)
                    return;
                result.Add(v);
            }
            foreach (var child in Children(e))
                Collect(child, result);
        }

        /// <summary>The logical children, and a Forms ListView's rows (its cells' views).</summary>
        internal static IEnumerable<Element> Children(Element e)
        {
            if (e is ListView list)
                return Rows(list).Select(r => (Element)r.Cell);
            if (e is ViewCell cell)
                return cell.View != null ? new Element[] { cell.View } : new Element[0];
            return ((IElementController)e).LogicalChildren;
        }

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ListView, Dictionary<object, Cell>> ShownCells =
            new System.Runtime.CompilerServices.ConditionalWeakTable<ListView, Dictionary<object, Cell>>();

        /// <summary>A ListView's rows as its platform list shows them: group headers, then each group's cells.</summary>
        internal static List<(Cell Cell, int Group, int Index, bool Header)> Rows(ListView list)
        {
            var rows = new List<(Cell, int, int, bool)>();
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                // With RecycleElement the list keeps no cells: the platform list holds one per row shown,
                // bound to its item, as long as the row stays.
                var cells = list.CachingStrategy == ListViewCachingStrategy.RecycleElement ? ShownCells.GetOrCreateValue(list) : null;
                // Outside RecycleElement every templated row is listed, scrolled out of view or
                // not, whereas a real Android list holds views only for the rows that fit on
                // screen.
                for (var i = 0; i < templated.Count; i++)
                {
                    var item = templated.ListProxy[i];
                    if (cells == null)
                        rows.Add((templated[i], 0, i, false));
                    else if (item != null && cells.TryGetValue(item, out var kept))
                        rows.Add((kept, 0, i, false));
                    else
                        rows.Add((item == null ? templated[i] : cells[item] = templated[i], 0, i, false));
                }
                return rows;
            }
            for (var g = 0; g < templated.Count; g++)
            {
                var group = templated.GetGroup(g);
                if (group.HeaderContent != null)
                    rows.Add((group.HeaderContent, g, -1, true));
                for (var i = 0; i < group.Count; i++)
                    rows.Add((group[i], g, i, false));
            }
            return rows;
        }

        // ---- the look ----

        /// <summary>Looks at the screen: numbers what is on it and returns it as text.</summary>
        public string Show()
        {
            _items.Clear();
            _text.Clear();
            var pages = ShownPages();
            var page = CurrentPage;
            if (_host.Activity == null || _host.Activity.IsFinishing)
            {
                _text.AppendLine("== (the app is closed)");
            }
            else if (page == null)
            {
                _text.AppendLine("== (no page)");
            }
            else
            {
                var path = string.Join(" > ", pages.Where(p => p != page).Select(p => p.GetType().Name));
                var menu = pages.OfType<MasterDetailPage>().Any(m => m.IsPresented);
                _text.Append("== ").Append(menu ? "menu: " : "").Append(page.GetType().Name);
                if (!string.IsNullOrEmpty(page.Title))
                    _text.Append(" \"").Append(page.Title).Append('"');
                if (path.Length > 0)
                    _text.Append("  (").Append(path).Append(')');
                if (page.IsBusy)
                    _text.Append("  [busy]");
                _text.AppendLine();

                foreach (var tabbed in pages.OfType<TabbedPage>())
                    foreach (var child in tabbed.Children)
                        Add(0, "Tab", child.Title, child, null, child == tabbed.CurrentPage ? "(selected)" : null);
                // The toolbar: the menu page's items while the menu is open, else those of the pages on screen.
                var masters = pages.OfType<MasterDetailPage>().Select(m => m.Master).ToList();
                foreach (var p in menu ? new List<Page> { page } : pages.Where(p => !masters.Contains(p)).ToList())
                    foreach (var item in p.ToolbarItems)
                        Add(0, "ToolbarItem", item.Text, item, null, item.IsEnabled ? null : "disabled");

                var roots = Roots(page);
                if (page is ContentPage content && content.Content != null && roots.FirstOrDefault() != content.Content)
                    _text.AppendLine("(popup)");
                foreach (var root in roots)
                    Walk(root, 0, null);
            }
            ShowPhone();
            return _text.ToString();
        }

        void ShowPhone()
        {
            foreach (var dialog in Phone.Dialogs.ToList())
            {
                if (dialog is AlertDialog alert)
                {
                    var buttons = alert.Buttons.OrderBy(b => b.Key < 0 ? 1 : 0).ThenBy(b => b.Key >= 0 ? b.Key : -b.Key).Select(b => b.Value);
                    var extra = dialog is DatePickerDialog d ? " date=" + d.DatePicker.DateTime.ToString("yyyy-MM-dd")
                        : dialog is TimePickerDialog t ? $" time={t.Hour:00}:{t.Minute:00}" : "";
                    _text.AppendLine($"[dialog] {Quote(alert.Title)}{(string.IsNullOrEmpty(alert.Message) ? "" : " " + Quote(alert.Message))}{extra} buttons: {string.Join(" | ", buttons)}");
                }
                else
                {
                    _text.AppendLine($"[dialog] {dialog.GetType().Name} {Quote(dialog.Title)}");
                }
            }
            foreach (var request in Phone.PermissionRequests.ToList())
                _text.AppendLine($"[permission] allow {string.Join(", ", request.Permissions.Select(p => p.Split('.').Last()))}? buttons: Allow | Deny");
            if (_host.Touch.MediaRequest != null)
                _text.AppendLine($"[{_host.Touch.MediaRequest}] open: give an image with photo <file>, or back");
            var running = Phone.Running;
            if (running.Count > 0)
                _text.AppendLine("[services] " + string.Join(", ", running.Select(s => s.GetType().Name)));
            var toasts = Phone.Toasts.ToList();
            // Each toast is printed once, at the first look after it was shown, and then never
            // again; a phone's toast instead stays on screen for its display time whether or not
            // anyone looks.
            for (; _toasts < toasts.Count; _toasts++)
                _text.AppendLine("[toast] " + (toasts[_toasts].Text ?? "").Replace("\r", "").Replace("\n", "\\n"));
            var activities = Phone.StartedActivities.ToList();
            for (; _activities < activities.Count; _activities++)
                _text.AppendLine("[intent] " + activities[_activities]);
            foreach (var failure in _failures)
                _text.AppendLine("[crash] " + failure.GetType().Name + ": " + failure.Message);
            _failures.Clear();
            var crashes = Phone.Crashes.ToList();
            for (; _crashes < crashes.Count; _crashes++)
                _text.AppendLine("[crash] " + crashes[_crashes].GetType().Name + ": " + crashes[_crashes].Message);
        }

        void Walk(Element e, int depth, object owner)
        {
            // An element counts as shown when it and every element above it have IsVisible set;
            // unlike a real screen, being scrolled out of a ScrollView, clipped by its parent,
            // covered, zero-sized or fully transparent does not keep it out of the look.
            if (e is VisualElement v && !v.IsVisible)
                return;

            var tappable = e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            if (e is Cell cell && cell.Parent is ListView)
            {
                if (cell is TextCell text)
                {
                    Add(depth, "Row", text.Text, cell, null, string.IsNullOrEmpty(text.Detail) ? null : Quote(text.Detail));
                    return;
                }
                Add(depth, "Row", null, cell, null, null);
                owner = cell;
                depth++;
            }
            else if (e is TabViewHeaderItem header)
            {
                Add(depth, "Tab", header.Text, header, null, header.IsSelected ? "(selected)" : null);
                return;
            }
            else if (tappable && !(e is Button))
            {
                var inList = InList(e) != null;
                var group = inList ? e.BindingContext as GroupHeaderContext : null;
                var kind = e is ExpanderHeader ? "Expander" : group != null ? "Group" : inList ? "Row" : e.GetType().Name;
                var state = e is ExpanderHeader && e.Parent is RadExpander expander ? (expander.IsExpanded ? "(expanded)" : "(collapsed)")
                    : group != null ? (group.IsExpanded ? "(expanded)" : "(collapsed)") : inList ? null : "(tap)";
                Add(depth, kind, null, e, null, state);
                owner = e;
                depth++;
            }

            if (Describe(e, depth, owner))
                return;
            foreach (var child in Children(e))
                Walk(child, depth, owner);
        }

        /// <summary>The RadListView the element is shown in, if any.</summary>
        internal static RadListView InList(Element e)
        {
            for (var parent = e.Parent; parent != null; parent = parent.Parent)
                if (parent is RadListView list)
                    return list;
            return null;
        }

        /// <summary>Adds the line for an element that shows something itself; true when its children are not walked.</summary>
        bool Describe(Element e, int depth, object owner)
        {
            string Disabled(VisualElement v) => v.IsEnabled ? null : "disabled";
            switch (e)
            {
                case Entry entry:
                    Add(depth, "Entry", null, entry, owner, $"placeholder={Quote(entry.Placeholder)} text={Quote(entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text)}"
                        + (entry.IsReadOnly ? " readonly" : "") + (entry.IsEnabled ? "" : " disabled"));
                    return true;
                case Editor editor:
                    Add(depth, "Editor", null, editor, owner, $"placeholder={Quote(editor.Placeholder)} text={Quote(editor.Text)}" + (editor.IsEnabled ? "" : " disabled"));
                    return true;
                case SearchBar search:
                    Add(depth, "SearchBar", null, search, owner, $"placeholder={Quote(search.Placeholder)} text={Quote(search.Text)}");
                    return true;
                case Button button:
                    // A button without text laid over other views in its grid reads as what it covers.
                    var covered = string.IsNullOrEmpty(button.Text) && button.Parent is Grid grid
                        ? string.Join(" ", grid.Children.Where(c => c != button && c.IsVisible && Touch.Above(c) == button).OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t)))
                        : "";
                    Add(depth, "Button", button.Text, button, owner, string.Join(" ", new[] { covered.Length > 0 ? "over " + Quote(covered) : null, Disabled(button) }.Where(d => d != null)));
                    return true;
                case Picker picker:
                    var items = picker.Items.Take(12).ToList();
                    Add(depth, "Picker", null, picker, owner, $"title={Quote(picker.Title)} selected={Quote(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "")}"
                        + $" items=[{string.Join(", ", items)}{(picker.Items.Count > items.Count ? ", ..." : "")}]" + (picker.IsEnabled ? "" : " disabled"));
                    return true;
                case DatePicker date:
                    Add(depth, "DatePicker", null, date, owner, "date=" + Quote(date.Date.ToString(string.IsNullOrEmpty(date.Format) ? "yyyy-MM-dd" : date.Format)) + (date.IsEnabled ? "" : " disabled"));
                    return true;
                case TimePicker time:
                    Add(depth, "TimePicker", null, time, owner, "time=" + Quote(DateTime.Today.Add(time.Time).ToString(string.IsNullOrEmpty(time.Format) ? "HH:mm" : time.Format)) + (time.IsEnabled ? "" : " disabled"));
                    return true;
                case Switch toggle:
                    Add(depth, "Switch", null, toggle, owner, (toggle.IsToggled ? "on" : "off") + (toggle.IsEnabled ? "" : " disabled"));
                    return true;
                case CheckBox check:
                    Add(depth, "CheckBox", null, check, owner, (check.IsChecked ? "checked" : "unchecked") + (check.IsEnabled ? "" : " disabled"));
                    return true;
                case Slider slider:
                    Add(depth, "Slider", null, slider, owner, "value=" + slider.Value);
                    return true;
                case Stepper stepper:
                    Add(depth, "Stepper", null, stepper, owner, "value=" + stepper.Value);
                    return true;
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrEmpty(text))
                        Add(depth, "Label", text, label, owner, null);
                    return true;
                case Image image:
                    var source = Source(image.Source);
                    if (source != null)
                        Add(depth, "Image", null, image, owner, source);
                    return true;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        Add(depth, "ActivityIndicator", null, indicator, owner, "running");
                    return true;
                case ProgressBar progress:
                    Add(depth, "ProgressBar", null, progress, owner, $"{progress.Progress:P0}");
                    return true;
                case SignaturePadView pad:
                    Add(depth, "SignaturePad", null, pad, owner, pad.IsBlank ? "blank" : $"signed ({pad.Points.Count()} points)");
                    return true;
                case WebView web:
                    Add(depth, "WebView", null, web, owner, (web.Source as UrlWebViewSource)?.Url);
                    return true;
                case GMap map:
                    Add(depth, "Map", null, map, owner, $"pins={map.Pins.Count}");
                    var native = NativeMap(map);
                    if (native != null)
                    {
                        foreach (var marker in native.Markers)
                            Add(depth + 1, "Marker", marker.Title, marker, native, string.IsNullOrEmpty(marker.Snippet) ? null : Quote(marker.Snippet));
                        if (native.InfoWindowMarker != null)
                            Add(depth + 1, "InfoWindow", native.InfoWindowMarker.Title, native, null, Quote(string.Join(" | ", Texts(native.InfoWindow))));
                    }
                    return true;
            }
            return false;
        }

        void Add(int depth, string kind, string text, object target, object owner, string details)
        {
            var item = new ScreenItem { Number = _items.Count + 1, Kind = kind, Text = text, Target = target, Owner = owner };
            var line = new StringBuilder().Append(' ', depth * 2).Append('#').Append(item.Number).Append(' ').Append(kind);
            if (text != null)
                line.Append(' ').Append(Quote(text));
            if (!string.IsNullOrEmpty(details))
                line.Append(' ').Append(details);
            item.Line = line.ToString();
            _items.Add(item);
            _text.AppendLine(item.Line);
        }

        static string Quote(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";

        static string Source(ImageSource source) => source switch
        {
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            FontImageSource font => "glyph " + font.Glyph,
            null => null,
            _ => source.GetType().Name
        };

        static IEnumerable<string> Texts(Android.Views.View view)
        {
            if (view is Android.Widget.TextView text && !string.IsNullOrEmpty(text.Text))
                yield return text.Text;
            if (view is Android.Views.ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    foreach (var t in Texts(group.GetChildAt(i)))
                        yield return t;
        }

        /// <summary>The GoogleMap the map's renderer draws on.</summary>
        internal static GoogleMap NativeMap(GMap map)
        {
            var renderer = Platform.GetRenderer(map);
            for (var type = renderer?.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty("NativeMap", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (property != null)
                    return property.GetValue(renderer) as GoogleMap;
            }
            return null;
        }
    }
}
