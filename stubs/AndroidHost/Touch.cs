// The phone's touch, keys and camera as console commands (no Android type): each command does what the user's
// finger does through the Forms platform (taps, focus, typed text, picker choices, dialogs, back, the side
// menu), then lets the app settle and returns the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.StandIn;
using Plugin.Media;
using SignaturePad.Forms;
using Telerik.XamarinForms.DataControls;
using Xamarin.Forms;

namespace AlviLin.AndroidHost
{
    public sealed class Touch
    {
        /// <summary>A command the screen cannot carry out as given.</summary>
        sealed class CommandException : Exception
        {
            public CommandException(string message) : base(message) { }
        }

        readonly Host _host;
        readonly string _startDirectory = Environment.CurrentDirectory;
        TaskCompletionSource<string> _media;
        string _mediaKind;
        string _nextPhoto;

        internal Touch(Host host)
        {
            _host = host;
            CrossMedia.Camera = () => OpenMedia("camera");
            CrossMedia.Gallery = () => OpenMedia("gallery");
        }

        /// <summary>"camera" or "gallery" while one is open waiting for the user's image; else null.</summary>
        public string MediaRequest => _media != null ? _mediaKind : null;

        Task<string> OpenMedia(string kind)
        {
            if (_nextPhoto != null)
            {
                var photo = _nextPhoto;
                _nextPhoto = null;
                return Task.FromResult(photo);
            }
            _mediaKind = kind;
            _media = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            return _media.Task;
        }

        /// <summary>The phone's GPS gets a fix: "location <latitude> <longitude>".</summary>
        static void Location(string rest)
        {
            var parts = rest.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
                throw new CommandException("location <latitude> <longitude>");
            Phone.SetLocation(latitude, longitude);
        }

        /// <summary>Carries out one command line (see the command list under Start in README.md), then returns the screen.</summary>
        public string Do(string line)
        {
            line = (line ?? "").Trim();
            var space = line.IndexOf(' ');
            var command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string error = null;
            try
            {
                switch (command)
                {
                    case "":
                    case "screen": break;
                    case "tap": Tap(rest); break;
                    case "hold": Hold(rest); break;
                    case "type": Type(rest); break;
                    case "pick": Pick(rest); break;
                    case "toggle": Toggle(rest); break;
                    case "date": Date(rest); break;
                    case "time": Time(rest); break;
                    case "sign": Sign(rest); break;
                    case "photo": Photo(rest); break;
                    case "camera": Phone.SetCameraImage(File(rest)); break;
                    case "location": Location(rest); break;
                    case "answer": Answer(rest); break;
                    case "back": Back(); break;
                    case "menu": Menu(); break;
                    // The phone's network switch (airplane mode): the app sees it through the connectivity manager.
                    case "network": Phone.Online = rest.ToLowerInvariant() != "off"; break;
                    case "wait":
                        if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) || seconds < 0)
                            throw new CommandException("wait <seconds>");
                        _host.Wait(seconds);
                        break;
                    default:
                        throw new CommandException("unknown command: " + command
                            + " (screen, tap, hold, type, pick, toggle, date, time, sign, photo, camera, answer, back, menu, network, wait, location, quit)");
                }
            }
            catch (CommandException e)
            {
                error = "! " + e.Message + Environment.NewLine;
            }
            catch (Exception e)
            {
                // What the app throws on the main thread while handling the touch.
                _host.Screen.Fail(e);
            }
            _host.Settle();
            return error + _host.Screen.Show();
        }

        // ---- finding what the user points at ----

        IReadOnlyList<ScreenItem> Items => _host.Screen.Items;

        static bool Same(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>The names an item answers to: its text, an input's placeholder, a picker's title.</summary>
        static IEnumerable<string> Names(ScreenItem item)
        {
            yield return item.Text;
            switch (item.Target)
            {
                case Entry e: yield return e.Placeholder; break;
                case Editor e: yield return e.Placeholder; break;
                case SearchBar s: yield return s.Placeholder; break;
                case Picker p: yield return p.Title; break;
            }
        }

        ScreenItem ByNumber(string token)
        {
            if (!token.StartsWith("#") || !int.TryParse(token.Substring(1), out var n) || n < 1 || n > Items.Count)
                throw new CommandException("no element " + token + " on the screen");
            return Items[n - 1];
        }

        /// <summary>The item named by the whole text: "#n", else its text (whole, else part of it).</summary>
        ScreenItem Find(string text)
        {
            if (text.Length == 0)
                throw new CommandException("which element? (#n or its text)");
            if (text.StartsWith("#"))
                return ByNumber(text);
            text = Unquote(text);
            return Items.FirstOrDefault(i => Names(i).Any(n => Same(n, text)))
                ?? Items.FirstOrDefault(i => Names(i).Any(n => n != null && n.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                ?? throw new CommandException("nothing on the screen reads \"" + text + "\"");
        }

        /// <summary>"#n rest", "\"name\" rest" or "name rest" (the longest leading words naming a fitting item).</summary>
        (ScreenItem Item, string Argument) FindWithArgument(string args, Func<ScreenItem, bool> fits, string what)
        {
            if (args.StartsWith("#"))
            {
                var space = args.IndexOf(' ');
                var item = ByNumber(space < 0 ? args : args.Substring(0, space));
                if (!fits(item))
                    throw new CommandException("#" + item.Number + " is no " + what);
                return (item, space < 0 ? "" : args.Substring(space + 1).Trim());
            }
            if (args.StartsWith("\""))
            {
                var end = args.IndexOf('"', 1);
                if (end > 0)
                {
                    var name = args.Substring(1, end - 1);
                    var item = Items.FirstOrDefault(i => fits(i) && Names(i).Any(n => Same(n, name)))
                        ?? throw new CommandException($"no {what} \"{name}\" on the screen");
                    return (item, args.Substring(end + 1).Trim());
                }
            }
            var words = args.Split(' ');
            for (var k = words.Length; k >= 1; k--)
            {
                var name = string.Join(" ", words.Take(k));
                var item = Items.FirstOrDefault(i => fits(i) && Names(i).Any(n => Same(n, name)));
                if (item != null)
                    return (item, string.Join(" ", words.Skip(k)));
            }
            throw new CommandException($"which {what}? (#n or its name, then the value)");
        }

        static string Unquote(string s) => s.Length >= 2 && s.StartsWith("\"") && s.EndsWith("\"") ? s.Substring(1, s.Length - 2) : s;

        string File(string path)
        {
            path = Unquote(path);
            if (path.Length == 0)
                throw new CommandException("which image file?");
            var full = Path.GetFullPath(path, _startDirectory);
            if (!System.IO.File.Exists(full))
                throw new CommandException("no file " + full);
            return full;
        }

        void NoDialogOpen()
        {
            if (Phone.Dialogs.Count > 0 || Phone.PermissionRequests.Count > 0)
                throw new CommandException("a dialog is open: answer it (or back)");
            if (_media != null)
                throw new CommandException("the " + _mediaKind + " is open: photo <file> (or back)");
        }

        // ---- the commands ----

        void Tap(string args)
        {
            var item = Find(args);
            NoDialogOpen();
            switch (item.Target)
            {
                case ToolbarItem toolbarItem:
                    if (!toolbarItem.IsEnabled)
                        throw new CommandException("#" + item.Number + " is disabled");
                    ((IMenuItemController)toolbarItem).Activate();
                    return;
                case Page tab when tab.Parent is TabbedPage tabbed:
                    tabbed.CurrentPage = tab;
                    return;
                case Marker marker:
                    ((GoogleMap)item.Owner).ClickMarker(marker);
                    return;
                case GoogleMap map:
                    map.ClickInfoWindow();
                    return;
                case Element element:
                    TapElement(element);
                    return;
            }
        }

        /// <summary>A finger on the element: the innermost thing under it that takes a tap gets it.</summary>
        void TapElement(Element element)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                // What is drawn over it in the same grid cell takes the touch first.
                var above = Above(e);
                if (above != null)
                {
                    TapElement(above);
                    return;
                }
                if (e is VisualElement v && !v.IsEnabled)
                    throw new CommandException(e.GetType().Name + " is disabled");
                switch (e)
                {
                    case Button button:
                        // Pressed, released and clicked are sent one straight after the other with
                        // no time between; on a device the renderer sends pressed at the finger's
                        // down event and released and clicked only when the finger lifts.
                        var controller = (IButtonController)button;
                        controller.SendPressed();
                        controller.SendReleased();
                        controller.SendClicked();
                        return;
                    case Switch _:
                    case CheckBox _:
                        Flip(e);
                        return;
                    case InputView input:
                        Focus(input);
                        return;
                    case Picker _:
                    case DatePicker _:
                    case TimePicker _:
                        Focus((VisualElement)e);
                        return;
                    case Cell cell when cell.Parent is ListView list:
                        var row = Screen.Rows(list).First(r => r.Cell == cell);
                        if (list.IsGroupingEnabled)
                            list.NotifyRowTapped(row.Group, row.Index, cell);
                        else
                            list.NotifyRowTapped(row.Index, cell);
                        return;
                    case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                        var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                        var single = taps.Where(t => t.NumberOfTapsRequired <= 1).ToList();
                        // Recognizers that want more taps get them when no single-tap one is there.
                        foreach (var tap in single.Count > 0 ? single : taps)
                            tap.SendTapped(view);
                        return;
                }
            }
            throw new CommandException("nothing takes a tap there");
        }

        /// <summary>The topmost later sibling in a grid that covers the element's place in its cell and takes touches.</summary>
        internal static View Above(Element element)
        {
            // The covering view is chosen from grid row and column spans and layout alignment
            // alone, unlike Android, which gives the touch to the topmost child whose laid-out
            // bounds contain the touch point; margins, sizes, padding and translations play no
            // part here.
            if (!(element is View view) || !(view.Parent is Grid grid))
                return null;
            var children = grid.Children.ToList();
            int row = Grid.GetRow(view), column = Grid.GetColumn(view);
            return children.Skip(children.IndexOf(view) + 1).Reverse().FirstOrDefault(o =>
                o.IsVisible && !o.InputTransparent && TakesTouch(o)
                && row >= Grid.GetRow(o) && row < Grid.GetRow(o) + Grid.GetRowSpan(o)
                && column >= Grid.GetColumn(o) && column < Grid.GetColumn(o) + Grid.GetColumnSpan(o)
                && !Apart(view.VerticalOptions, o.VerticalOptions) && !Apart(view.HorizontalOptions, o.HorizontalOptions));
        }

        /// <summary>Two views placed at different ends (start, centre, end) of a cell, neither filling it, do not overlap.</summary>
        static bool Apart(LayoutOptions a, LayoutOptions b) =>
            a.Alignment != LayoutAlignment.Fill && b.Alignment != LayoutAlignment.Fill && a.Alignment != b.Alignment;

        static bool TakesTouch(View view) =>
            view is Button || view is InputView || view is Picker || view is DatePicker || view is TimePicker || view is Switch || view is CheckBox
            || view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        /// <summary>A long press on a RadListView row (the row under the element).</summary>
        void Hold(string args)
        {
            var item = Find(args);
            NoDialogOpen();
            for (var e = item.Target as Element; e != null; e = e.Parent)
            {
                if (e is View row && row.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && Screen.InList(row) is RadListView list)
                {
                    list.HoldItem(row.BindingContext);
                    return;
                }
            }
            throw new CommandException("#" + item.Number + " is not a list row");
        }

        void Type(string args)
        {
            var (item, text) = FindWithArgument(args, i => i.Target is InputView, "entry");
            NoDialogOpen();
            var input = (InputView)item.Target;
            if (!input.IsEnabled || input.IsReadOnly)
                throw new CommandException("#" + item.Number + " takes no text");
            Focus(input);
            ((IElementController)input).SetValueFromRenderer(InputView.TextProperty, Unquote(text));
            switch (input)
            {
                case Entry entry: ((IEntryController)entry).SendCompleted(); break;
                case Editor editor: ((IEditorController)editor).SendCompleted(); break;
                case SearchBar search: ((ISearchBarController)search).OnSearchButtonPressed(); break;
            }
            Unfocus(input);
        }

        void Pick(string args)
        {
            var (item, choice) = FindWithArgument(args, i => i.Target is Picker, "picker");
            NoDialogOpen();
            var picker = (Picker)item.Target;
            if (!picker.IsEnabled)
                throw new CommandException("#" + item.Number + " is disabled");
            choice = Unquote(choice);
            var index = picker.Items.ToList().FindIndex(i => Same(i, choice));
            if (index < 0)
                index = picker.Items.ToList().FindIndex(i => i != null && i.IndexOf(choice, StringComparison.OrdinalIgnoreCase) >= 0);
            if (index < 0)
                throw new CommandException($"#{item.Number} has no item \"{choice}\"");
            Focus(picker);
            ((IElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, index);
            Unfocus(picker);
        }

        void Toggle(string args)
        {
            var item = Find(args);
            NoDialogOpen();
            var element = item.Target as Element;
            var target = element is Switch || element is CheckBox ? element : Descendants(element).FirstOrDefault(e => e is Switch || e is CheckBox);
            if (target == null)
                throw new CommandException("#" + item.Number + " is no switch or check box");
            if (!((VisualElement)target).IsEnabled)
                throw new CommandException("#" + item.Number + " is disabled");
            Flip(target);
        }

        static void Flip(Element e)
        {
            if (e is Switch s)
                ((IElementController)s).SetValueFromRenderer(Switch.IsToggledProperty, !s.IsToggled);
            else if (e is CheckBox c)
                ((IElementController)c).SetValueFromRenderer(CheckBox.IsCheckedProperty, !c.IsChecked);
        }

        static IEnumerable<Element> Descendants(Element e)
        {
            if (e == null)
                yield break;
            foreach (var child in Screen.Children(e))
            {
                yield return child;
                foreach (var d in Descendants(child))
                    yield return d;
            }
        }

        void Date(string args)
        {
            var (item, value) = FindWithArgument(args, i => i.Target is DatePicker, "date picker");
            if (!DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                throw new CommandException("date <#n> <yyyy-MM-dd>");
            var dialog = OpenDialog<DatePickerDialog>((VisualElement)item.Target, item);
            dialog.UpdateDate(date.Year, date.Month - 1, date.Day);
            dialog.PerformClick((int)DialogButtonType.Positive);
        }

        void Time(string args)
        {
            var (item, value) = FindWithArgument(args, i => i.Target is TimePicker, "time picker");
            if (!DateTime.TryParseExact(value, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
                throw new CommandException("time <#n> <HH:mm>");
            var dialog = OpenDialog<TimePickerDialog>((VisualElement)item.Target, item);
            dialog.UpdateTime(time.Hour, time.Minute);
            dialog.PerformClick((int)DialogButtonType.Positive);
        }

        /// <summary>Taps the picker, whose renderer opens its dialog.</summary>
        T OpenDialog<T>(VisualElement picker, ScreenItem item) where T : Dialog
        {
            NoDialogOpen();
            if (!picker.IsEnabled)
                throw new CommandException("#" + item.Number + " is disabled");
            picker.Focus();
            _host.Settle(2);
            return Phone.Dialogs.OfType<T>().LastOrDefault() ?? throw new CommandException("no dialog opened for #" + item.Number);
        }

        void Sign(string args)
        {
            var item = Find(args);
            NoDialogOpen();
            if (!(item.Target is SignaturePadView pad))
                throw new CommandException("#" + item.Number + " is no signature pad");
            var w = pad.Width > 0 ? pad.Width : 300;
            var h = pad.Height > 0 ? pad.Height : 150;
            // A fixed zigzag of five points stands in for the user's finger, running across the
            // pad from left to right; when the pad has no laid-out size it is drawn as if the pad
            // were 300 by 150.
            pad.AddStroke(new[] { 0.1, 0.3, 0.5, 0.7, 0.9 }.Select((x, i) => new Point(x * w, (i % 2 == 0 ? 0.7 : 0.3) * h)));
        }

        void Photo(string args)
        {
            var path = File(args);
            var media = _media;
            if (media == null)
            {
                // The next camera or gallery the app opens returns it.
                _nextPhoto = path;
                return;
            }
            _media = null;
            media.TrySetResult(path);
        }

        void Answer(string args)
        {
            var text = Unquote(args);
            if (Phone.PermissionRequests.Count > 0)
            {
                if (!Same(text, "Allow") && !Same(text, "Deny"))
                    throw new CommandException("answer Allow or Deny");
                Phone.AnswerPermissions(Same(text, "Allow"));
                return;
            }
            var dialog = Phone.Dialogs.OfType<AlertDialog>().LastOrDefault() ?? throw new CommandException("no dialog is open");
            var button = dialog.Buttons.FirstOrDefault(b => Same(b.Value, text));
            if (button.Value == null)
                throw new CommandException($"the dialog has no button \"{text}\" ({string.Join(" | ", dialog.Buttons.Values)})");
            dialog.PerformClick(button.Key);
        }

        void Back()
        {
            if (_media != null)
            {
                var media = _media;
                _media = null;
                media.TrySetResult(null);
                return;
            }
            if (Phone.PermissionRequests.Count > 0)
            {
                Phone.AnswerPermissions(false);
                return;
            }
            var dialog = Phone.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                dialog.Cancel();
                return;
            }
            // An open side menu closes first (the drawer's part on Android).
            var menu = _host.Screen.ShownPages().OfType<MasterDetailPage>().LastOrDefault(m => m.IsPresented);
            if (menu != null)
            {
                ((IElementController)menu).SetValueFromRenderer(MasterDetailPage.IsPresentedProperty, false);
                return;
            }
            var modal = _host.App?.MainPage?.Navigation.ModalStack.LastOrDefault();
            if (modal != null && modal.SendBackButtonPressed())
                return;
            _host.Activity.OnBackPressed();
        }

        void Menu()
        {
            NoDialogOpen();
            var page = _host.Screen.ShownPages().OfType<MasterDetailPage>().LastOrDefault()
                ?? throw new CommandException("this screen has no side menu");
            ((IElementController)page).SetValueFromRenderer(MasterDetailPage.IsPresentedProperty, true);
        }

        // ---- focus, as the platform gives it ----

        static void Focus(VisualElement element)
        {
            if (!element.Focus() && !element.IsFocused)
                ((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        static void Unfocus(VisualElement element)
        {
            element.Unfocus();
            if (element.IsFocused)
                ((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }
    }
}
