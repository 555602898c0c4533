// Stands in for Telerik UI for Xamarin (RadTabView, TabViewItem, TabViewHeaderItem), written from this
// app's callers: a strip of tab headers above the content of the selected tab.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    /// <summary>
    /// Shows the headers of its items in a row and, below them, the content of the selected item
    /// (the other contents stay in the tree, hidden, so they keep their binding context). A tap on a
    /// header selects its item. Selecting happens through SelectedItem or an item's IsSelected; once a
    /// tab is selected one stays selected (a null SelectedItem, e.g. from a view model that has none yet,
    /// keeps the current tab).
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class RadTabView : ContentView
    {
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(RadTabView), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RadTabView)b).OnSelectedItemChanged(),
                coerceValue: (b, v) => v ?? ((RadTabView)b).SelectedItem);

        readonly StackLayout _headers = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        readonly Grid _contents = new Grid();
        readonly Dictionary<TabViewItem, TapGestureRecognizer> _taps = new Dictionary<TabViewItem, TapGestureRecognizer>();

        public RadTabView()
        {
            var root = new Grid { RowSpacing = 0 };
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            Grid.SetRow(_contents, 1);
            root.Children.Add(_headers);
            root.Children.Add(_contents);
            Content = root;

            Items = new ObservableCollection<TabViewItem>();
            Items.CollectionChanged += OnItemsChanged;
        }

        public ObservableCollection<TabViewItem> Items { get; }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var item in Items)
            {
                SetInheritedBindingContext(item, BindingContext);
            }
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in _taps.Keys)
            {
                if (!Items.Contains(item))
                {
                    item.Owner = null;
                }
            }
            foreach (var item in Items)
            {
                if (item.Owner != this)
                {
                    item.Owner = this;
                    item.Parent = this;
                    SetInheritedBindingContext(item, BindingContext);
                }
                if (item.IsSelected && SelectedItem == null)
                {
                    SelectedItem = item;
                }
            }
            Refresh();
        }

        /// <summary>Lays out again the headers and contents of all items.</summary>
        internal void Refresh()
        {
            _headers.Children.Clear();
            _contents.Children.Clear();
            foreach (var pair in _taps)
            {
                pair.Key.Header?.GestureRecognizers.Remove(pair.Value);
            }
            _taps.Clear();

            foreach (var item in Items)
            {
                var tap = new TapGestureRecognizer();
                var tapped = item;
                tap.Tapped += (s, e) => tapped.IsSelected = true;
                _taps[item] = tap;

                if (item.Header != null)
                {
                    item.Header.IsSelected = item == SelectedItem;
                    item.Header.GestureRecognizers.Add(tap);
                    _headers.Children.Add(item.Header);
                }
                if (item.Content != null)
                {
                    item.Content.IsVisible = item == SelectedItem;
                    _contents.Children.Add(item.Content);
                }
            }
        }

        /// <summary>Called by an item whose IsSelected changed.</summary>
        internal void OnItemSelectedChanged(TabViewItem item)
        {
            if (item.IsSelected)
            {
                SelectedItem = item;
            }
        }

        void OnSelectedItemChanged()
        {
            foreach (var item in Items)
            {
                var selected = item == SelectedItem;
                if (item.IsSelected != selected)
                {
                    item.IsSelected = selected;
                }
                if (item.Header != null)
                {
                    item.Header.IsSelected = selected;
                }
                if (item.Content != null)
                {
                    item.Content.IsVisible = selected;
                }
            }
        }
    }

    /// <summary>One tab: its header, its content and whether it is selected.</summary>
    public class TabViewItem : Element
    {
        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabViewItem), false,
                propertyChanged: (b, o, n) => ((TabViewItem)b).Owner?.OnItemSelectedChanged((TabViewItem)b));

        public static readonly BindableProperty HeaderTextProperty =
            BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(TabViewItem), null);

        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(TabViewHeaderItem), typeof(TabViewItem), null,
                propertyChanged: (b, o, n) => ((TabViewItem)b).Owner?.Refresh());

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(TabViewItem), null,
                propertyChanged: (b, o, n) => ((TabViewItem)b).Owner?.Refresh());

        /// <summary>
        /// An item that sets only HeaderText gets a header showing that text.
        /// </summary>
        public TabViewItem()
        {
            var header = new TabViewHeaderItem();
            header.SetBinding(TabViewHeaderItem.TextProperty, new Binding(nameof(HeaderText), source: this));
            Header = header;
        }

        internal RadTabView Owner { get; set; }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        public TabViewHeaderItem Header
        {
            get => (TabViewHeaderItem)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }

    /// <summary>
    /// The header of a tab, drawn by its ControlTemplate (which reads Text and IsSelected); without one
    /// it shows its Text in a Label.
    /// </summary>
    public class TabViewHeaderItem : TemplatedView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TabViewHeaderItem), null);

        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabViewHeaderItem), false);

        public TabViewHeaderItem()
        {
            ControlTemplate = new ControlTemplate(() =>
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: RelativeBindingSource.TemplatedParent));
                return label;
            });
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }
    }
}
