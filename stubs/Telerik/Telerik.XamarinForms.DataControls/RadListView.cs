// Stands in for Telerik UI for Xamarin (RadListView), written from this app's callers: a list that shows
// its items through ItemTemplate, filtered, sorted and grouped by its descriptors, with selection on tap
// and group headers that open and close their groups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataControls.ListView.Commands;
using Xamarin.Forms;
using ListSelectionMode = Telerik.XamarinForms.DataControls.ListView.SelectionMode;
using GroupState = Telerik.XamarinForms.Primitives.ViewState;

namespace Telerik.XamarinForms.DataControls
{
    /// <summary>
    /// Lays out its rows as a StackLayout (or a Grid, for ListViewGridLayout) of the realised templates in
    /// a ScrollView, built again whenever the items, a descriptor collection or a template changes.
    /// Every row has a TapGestureRecognizer that calls TapItem; every group header one that calls
    /// TapGroupHeader. HoldItem is the long press on a row.
    /// </summary>
    public class RadListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadListView), null,
                propertyChanged: (b, o, n) => ((RadListView)b).OnItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RadListView), null, propertyChanged: Rebuild);

        public static readonly BindableProperty GroupHeaderTemplateProperty =
            BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(RadListView), null, propertyChanged: Rebuild);

        public static readonly BindableProperty GroupFooterTemplateProperty =
            BindableProperty.Create(nameof(GroupFooterTemplate), typeof(DataTemplate), typeof(RadListView), null, propertyChanged: Rebuild);

        public static readonly BindableProperty ItemStyleProperty =
            BindableProperty.Create(nameof(ItemStyle), typeof(ListViewItemStyle), typeof(RadListView), null, propertyChanged: Rebuild);

        public static readonly BindableProperty LayoutDefinitionProperty =
            BindableProperty.Create(nameof(LayoutDefinition), typeof(ListViewLayoutBase), typeof(RadListView), null, propertyChanged: Rebuild);

        public static readonly BindableProperty IsGroupingEnabledProperty =
            BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(RadListView), true, propertyChanged: Rebuild);

        public static readonly BindableProperty GroupViewStateProperty =
            BindableProperty.Create(nameof(GroupViewState), typeof(GroupState), typeof(RadListView), GroupState.Expanded,
                propertyChanged: (b, o, n) => ((RadListView)b).OnGroupViewStateChanged());

        public static readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(ListSelectionMode), typeof(RadListView), ListSelectionMode.Single);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(RadListView), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RadListView)b).OnSelectedItemChanged(o, n));

        public static readonly BindableProperty IsItemsReorderEnabledProperty =
            BindableProperty.Create(nameof(IsItemsReorderEnabled), typeof(bool), typeof(RadListView), false);

        public static readonly BindableProperty SortDescriptorsProperty =
            BindableProperty.Create(nameof(SortDescriptors), typeof(ObservableCollection<SortDescriptorBase>), typeof(RadListView), null,
                propertyChanged: OnDescriptorsReplaced, defaultValueCreator: b => new ObservableCollection<SortDescriptorBase>());

        public static readonly BindableProperty GroupDescriptorsProperty =
            BindableProperty.Create(nameof(GroupDescriptors), typeof(ObservableCollection<GroupDescriptorBase>), typeof(RadListView), null,
                propertyChanged: OnDescriptorsReplaced, defaultValueCreator: b => new ObservableCollection<GroupDescriptorBase>());

        public static readonly BindableProperty FilterDescriptorsProperty =
            BindableProperty.Create(nameof(FilterDescriptors), typeof(ObservableCollection<FilterDescriptorBase>), typeof(RadListView), null,
                propertyChanged: OnDescriptorsReplaced, defaultValueCreator: b => new ObservableCollection<FilterDescriptorBase>());

        static readonly object NullKey = new object();

        readonly StackLayout _rows = new StackLayout { Spacing = 0 };
        readonly Dictionary<string, bool> _expanded = new Dictionary<string, bool>();
        IReadOnlyList<GroupHeaderContext> _groups = new GroupHeaderContext[0];

        public RadListView()
        {
            Content = new ScrollView { Content = _rows };
            Commands = new ObservableCollection<ListViewCommand>();
            SortDescriptors.CollectionChanged += OnDescriptorsChanged;
            GroupDescriptors.CollectionChanged += OnDescriptorsChanged;
            FilterDescriptors.CollectionChanged += OnDescriptorsChanged;
        }

        public event EventHandler<NotifyCollectionChangedEventArgs> SelectionChanged;

        public event EventHandler<ItemHoldEventArgs> ItemHold;

        public event EventHandler<ReorderStartingEventArgs> ReorderStarting;

        public event EventHandler<GroupHeaderTapEventArgs> GroupHeaderTapped;

        public event EventHandler<ListViewGroupExpandStateChangedEventArgs> GroupViewStateChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public DataTemplate GroupHeaderTemplate
        {
            get => (DataTemplate)GetValue(GroupHeaderTemplateProperty);
            set => SetValue(GroupHeaderTemplateProperty, value);
        }

        public DataTemplate GroupFooterTemplate
        {
            get => (DataTemplate)GetValue(GroupFooterTemplateProperty);
            set => SetValue(GroupFooterTemplateProperty, value);
        }

        public ListViewItemStyle ItemStyle
        {
            get => (ListViewItemStyle)GetValue(ItemStyleProperty);
            set => SetValue(ItemStyleProperty, value);
        }

        public ListViewLayoutBase LayoutDefinition
        {
            get => (ListViewLayoutBase)GetValue(LayoutDefinitionProperty);
            set => SetValue(LayoutDefinitionProperty, value);
        }

        public bool IsGroupingEnabled
        {
            get => (bool)GetValue(IsGroupingEnabledProperty);
            set => SetValue(IsGroupingEnabledProperty, value);
        }

        /// <summary>Expanded opens every group, Hidden closes every group; new groups start so.</summary>
        public GroupState GroupViewState
        {
            get => (GroupState)GetValue(GroupViewStateProperty);
            set => SetValue(GroupViewStateProperty, value);
        }

        /// <summary>None: a tap selects nothing. Single (and Multiple, kept as one selected item here): a tap selects the row's item.</summary>
        public ListSelectionMode SelectionMode
        {
            get => (ListSelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>When set, a long press (HoldItem) also starts dragging the item: ReorderStarting is raised.</summary>
        public bool IsItemsReorderEnabled
        {
            get => (bool)GetValue(IsItemsReorderEnabledProperty);
            set => SetValue(IsItemsReorderEnabledProperty, value);
        }

        public ObservableCollection<SortDescriptorBase> SortDescriptors
        {
            get => (ObservableCollection<SortDescriptorBase>)GetValue(SortDescriptorsProperty);
            set => SetValue(SortDescriptorsProperty, value);
        }

        public ObservableCollection<GroupDescriptorBase> GroupDescriptors
        {
            get => (ObservableCollection<GroupDescriptorBase>)GetValue(GroupDescriptorsProperty);
            set => SetValue(GroupDescriptorsProperty, value);
        }

        public ObservableCollection<FilterDescriptorBase> FilterDescriptors
        {
            get => (ObservableCollection<FilterDescriptorBase>)GetValue(FilterDescriptorsProperty);
            set => SetValue(FilterDescriptorsProperty, value);
        }

        /// <summary>Commands that replace the list's own handling of a user action (see CommandId).</summary>
        public ObservableCollection<ListViewCommand> Commands { get; }

        /// <summary>The groups shown now.</summary>
        public ListViewDataView GetDataView() => new ListViewDataView(_groups);

        /// <summary>A tap on the row of an item: selects it (unless SelectionMode is None).</summary>
        public void TapItem(object item)
        {
            if (SelectionMode != ListSelectionMode.None)
            {
                SelectedItem = item;
            }
        }

        /// <summary>A long press on the row of an item.</summary>
        public void HoldItem(object item)
        {
            // No gesture in this stub calls HoldItem; each row gets only a tap recognizer. So
            // ItemHold, and ReorderStarting after it, fire only when code calls this method,
            // whereas Telerik's RadListView raises ItemHold itself when the user presses and holds
            // an item.
            ItemHold?.Invoke(this, new ItemHoldEventArgs(item));
            if (IsItemsReorderEnabled)
            {
                // Only the event is raised here; no row is dragged and ItemsSource is never
                // reordered, whereas Telerik's RadListView lets the user drag the held item to a
                // new place in the list.
                ReorderStarting?.Invoke(this, new ReorderStartingEventArgs(item));
            }
        }

        /// <summary>
        /// A tap on a group header: runs the GroupHeaderTap command if there is one, else opens or
        /// closes the group; then raises GroupViewStateChanged and GroupHeaderTapped.
        /// </summary>
        public void TapGroupHeader(GroupHeaderContext group)
        {
            var command = Commands.FirstOrDefault(c => c.Id == CommandId.GroupHeaderTap);
            if (command != null)
            {
                if (command.CanExecute(group)) command.Execute(group);
            }
            else
            {
                group.IsExpanded = !group.IsExpanded;
            }
            GroupViewStateChanged?.Invoke(this, new ListViewGroupExpandStateChangedEventArgs());
            GroupHeaderTapped?.Invoke(this, new GroupHeaderTapEventArgs());
        }

        void OnItemsSourceChanged(INotifyCollectionChanged oldSource, INotifyCollectionChanged newSource)
        {
            if (oldSource != null) oldSource.CollectionChanged -= OnSourceChanged;
            if (newSource != null) newSource.CollectionChanged += OnSourceChanged;
            Rebuild();
        }

        void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        static void OnDescriptorsReplaced(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (RadListView)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection) oldCollection.CollectionChanged -= list.OnDescriptorsChanged;
            if (newValue is INotifyCollectionChanged newCollection) newCollection.CollectionChanged += list.OnDescriptorsChanged;
            list.Rebuild();
        }

        void OnDescriptorsChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        void OnSelectedItemChanged(object oldItem, object newItem)
        {
            NotifyCollectionChangedEventArgs args;
            if (oldItem != null && newItem != null)
                args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new List<object> { newItem }, new List<object> { oldItem });
            else if (newItem != null)
                args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<object> { newItem });
            else
                args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new List<object> { oldItem });
            SelectionChanged?.Invoke(this, args);
        }

        void OnGroupViewStateChanged()
        {
            if (GroupViewState == GroupState.Expanded) GetDataView().ExpandAll();
            else GetDataView().CollapseAll();
        }

        static void Rebuild(BindableObject bindable, object oldValue, object newValue) => ((RadListView)bindable).Rebuild();

        /// <summary>Filters, sorts and groups the items, and realises the rows again.</summary>
        void Rebuild()
        {
            // Every change realises every item again, and all rows stay in the ScrollView at once.
            // Telerik's RadListView virtualises instead: it creates views only for the items in
            // sight and reuses them as the list scrolls.
            IEnumerable<object> items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var filters = FilterDescriptors?.ToList() ?? new List<FilterDescriptorBase>();
            items = items.Where(item => filters.All(f => f.PassesFilter(item)));

            IOrderedEnumerable<object> sorted = null;
            foreach (var sort in SortDescriptors?.ToList() ?? new List<SortDescriptorBase>())
            {
                var ascending = sort.SortOrder == SortOrder.Ascending;
                if (sorted == null)
                    sorted = ascending ? items.OrderBy(sort.GetKey, PropertyValue.Comparer) : items.OrderByDescending(sort.GetKey, PropertyValue.Comparer);
                else
                    sorted = ascending ? sorted.ThenBy(sort.GetKey, PropertyValue.Comparer) : sorted.ThenByDescending(sort.GetKey, PropertyValue.Comparer);
            }
            var list = (sorted ?? items).ToList();

            _rows.Children.Clear();
            var groupDescriptors = IsGroupingEnabled ? GroupDescriptors?.ToList() : null;
            if (groupDescriptors != null && groupDescriptors.Count > 0)
            {
                _groups = Group(list, groupDescriptors, 0, "");
                foreach (var group in _groups)
                {
                    AddGroup(_rows, group);
                }
            }
            else
            {
                _groups = new GroupHeaderContext[0];
                AddItems(_rows, list);
            }
        }

        /// <summary>Splits items into the groups of descriptor number level (and those into the next level's).</summary>
        List<GroupHeaderContext> Group(List<object> items, List<GroupDescriptorBase> descriptors, int level, string path)
        {
            var descriptor = descriptors[level];
            var buckets = new Dictionary<object, List<object>>();
            var keys = new List<object>();
            foreach (var item in items)
            {
                var key = descriptor.GetKey(item) ?? NullKey;
                if (!buckets.TryGetValue(key, out var bucket))
                {
                    buckets[key] = bucket = new List<object>();
                    keys.Add(key);
                }
                bucket.Add(item);
            }

            Func<object, object> realKey = k => k == NullKey ? null : k;
            var ordered = descriptor.SortOrder == SortOrder.Ascending
                ? keys.OrderBy(realKey, PropertyValue.Comparer)
                : keys.OrderByDescending(realKey, PropertyValue.Comparer);

            var groups = new List<GroupHeaderContext>();
            foreach (var key in ordered)
            {
                var groupPath = path + "\u001f" + realKey(key);
                var expanded = _expanded.TryGetValue(groupPath, out var open) ? open : GroupViewState == GroupState.Expanded;
                var group = new GroupHeaderContext(realKey(key), buckets[key], expanded);
                if (level + 1 < descriptors.Count)
                {
                    group.ChildItems = Group(buckets[key], descriptors, level + 1, groupPath);
                }
                group.PropertyChanged += (s, e) => _expanded[groupPath] = group.IsExpanded;
                groups.Add(group);
            }
            return groups;
        }

        /// <summary>Adds a group: its header (a tap opens or closes it), its items, its footer.</summary>
        void AddGroup(Layout<View> layout, GroupHeaderContext group)
        {
            var header = new ContentView
            {
                Content = Realise(GroupHeaderTemplate, group) ?? new Label { Text = $"{group.Key}" },
                BindingContext = group
            };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => TapGroupHeader(group);
            header.GestureRecognizers.Add(tap);
            layout.Children.Add(header);

            var body = new StackLayout { Spacing = 0, IsVisible = group.IsExpanded };
            var subGroups = group.ChildItems.OfType<GroupHeaderContext>().ToList();
            if (subGroups.Count > 0)
            {
                foreach (var subGroup in subGroups) AddGroup(body, subGroup);
            }
            else
            {
                AddItems(body, group.Items);
            }
            group.PropertyChanged += (s, e) => body.IsVisible = group.IsExpanded;
            layout.Children.Add(body);

            var footer = Realise(GroupFooterTemplate, group);
            if (footer != null) layout.Children.Add(footer);
        }

        /// <summary>Adds the rows of items, stacked or, for ListViewGridLayout, SpanCount to a row.</summary>
        void AddItems(Layout<View> layout, IReadOnlyList<object> items)
        {
            var definition = LayoutDefinition;
            var spacing = definition?.VerticalItemSpacing ?? 0;
            if (definition is ListViewGridLayout gridLayout && gridLayout.SpanCount > 1)
            {
                var grid = new Grid { ColumnSpacing = gridLayout.HorizontalItemSpacing, RowSpacing = spacing };
                for (var c = 0; c < gridLayout.SpanCount; c++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                }
                for (var i = 0; i < items.Count; i++)
                {
                    var row = CreateRow(items[i]);
                    Grid.SetRow(row, i / gridLayout.SpanCount);
                    Grid.SetColumn(row, i % gridLayout.SpanCount);
                    grid.Children.Add(row);
                }
                layout.Children.Add(grid);
            }
            else
            {
                var stack = new StackLayout { Spacing = spacing };
                foreach (var item in items)
                {
                    stack.Children.Add(CreateRow(item));
                }
                layout.Children.Add(stack);
            }
        }

        /// <summary>The row of one item: its realised template inside the item style's border, tappable.</summary>
        View CreateRow(object item)
        {
            var view = Realise(ItemTemplate, item) ?? new Label { Text = $"{item}" };
            var style = ItemStyle;
            var row = style == null
                ? new ContentView { Content = view }
                : new ContentView
                {
                    BackgroundColor = style.BorderColor,
                    Padding = style.BorderThickness,
                    Content = new ContentView { BackgroundColor = style.BackgroundColor, Content = view }
                };
            row.BindingContext = item;
            var length = LayoutDefinition?.ItemLength ?? -1;
            if (length > 0) row.HeightRequest = length;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => TapItem(item);
            row.GestureRecognizers.Add(tap);
            return row;
        }

        /// <summary>Creates the view of a template (or of the template a selector picks) for a context.</summary>
        View Realise(DataTemplate template, object context)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(context, this);
            }
            var content = template?.CreateContent();
            var view = content as View;
            if (content is ViewCell cell)
            {
                view = cell.View;
                cell.View = null;
            }
            if (view != null)
            {
                view.BindingContext = context;
            }
            return view;
        }
    }
}
