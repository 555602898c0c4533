// Stands in for Telerik UI for Xamarin (RadDataGrid, DataGridTemplateColumn and the user-mode enums), written
// from this app's callers: a grid with a header row and one row per item, each cell realised from its
// column's CellContentTemplate.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataGrid
{
    public enum DataGridUserEditMode
    {
        None,
        Cell
    }

    public enum DataGridUserSortMode
    {
        None,
        Single,
        Multiple
    }

    public enum DataGridUserFilterMode
    {
        Auto,
        Enabled,
        Disabled
    }

    public enum DataGridUserGroupMode
    {
        Auto,
        Enabled,
        Disabled
    }

    /// <summary>A column of the grid; HeaderText heads it.</summary>
    public abstract class DataGridColumn : BindableObject
    {
        public static readonly BindableProperty HeaderTextProperty =
            BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(DataGridColumn), null);

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        /// <summary>The view of this column's cell for an item.</summary>
        internal abstract View CreateCell(object item);
    }

    /// <summary>A column whose cells show CellContentTemplate with the row's item as binding context.</summary>
    public class DataGridTemplateColumn : DataGridColumn
    {
        public static readonly BindableProperty CellContentTemplateProperty =
            BindableProperty.Create(nameof(CellContentTemplate), typeof(DataTemplate), typeof(DataGridTemplateColumn), null);

        public DataTemplate CellContentTemplate
        {
            get => (DataTemplate)GetValue(CellContentTemplateProperty);
            set => SetValue(CellContentTemplateProperty, value);
        }

        internal override View CreateCell(object item)
        {
            var template = CellContentTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : CellContentTemplate;
            var content = template?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = $"{item}" };
            view.BindingContext = item;
            return view;
        }
    }

    /// <summary>
    /// Shows the declared Columns (AutoGenerateColumns, False here, adds none) over the items of
    /// ItemsSource, in a Grid inside a ScrollView, built again when the items or the columns change.
    /// The user modes are kept; template columns without sort or edit templates offer neither.
    /// </summary>
    public class RadDataGrid : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadDataGrid), null,
                propertyChanged: (b, o, n) => ((RadDataGrid)b).OnItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));

        /// <summary>
        /// Stored but never read: Rebuild shows only the declared Columns. In Telerik's RadDataGrid
        /// this defaults to true, and the grid then generates columns from the items' properties.
        /// </summary>
        public static readonly BindableProperty AutoGenerateColumnsProperty =
            BindableProperty.Create(nameof(AutoGenerateColumns), typeof(bool), typeof(RadDataGrid), false);

        public static readonly BindableProperty UserEditModeProperty =
            BindableProperty.Create(nameof(UserEditMode), typeof(DataGridUserEditMode), typeof(RadDataGrid), DataGridUserEditMode.None);

        public static readonly BindableProperty UserSortModeProperty =
            BindableProperty.Create(nameof(UserSortMode), typeof(DataGridUserSortMode), typeof(RadDataGrid), DataGridUserSortMode.None);

        public static readonly BindableProperty UserFilterModeProperty =
            BindableProperty.Create(nameof(UserFilterMode), typeof(DataGridUserFilterMode), typeof(RadDataGrid), DataGridUserFilterMode.Auto);

        public static readonly BindableProperty UserGroupModeProperty =
            BindableProperty.Create(nameof(UserGroupMode), typeof(DataGridUserGroupMode), typeof(RadDataGrid), DataGridUserGroupMode.Auto);

        public static readonly BindableProperty ColumnsProperty =
            BindableProperty.Create(nameof(Columns), typeof(ObservableCollection<DataGridColumn>), typeof(RadDataGrid), null,
                defaultValueCreator: b => new ObservableCollection<DataGridColumn>());

        readonly Grid _grid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };

        public RadDataGrid()
        {
            Content = new ScrollView { Content = _grid };
            Columns.CollectionChanged += (s, e) =>
            {
                foreach (DataGridColumn column in e.NewItems ?? new DataGridColumn[0])
                {
                    column.PropertyChanged += (cs, ce) => Rebuild();
                }
                Rebuild();
            };
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public bool AutoGenerateColumns
        {
            get => (bool)GetValue(AutoGenerateColumnsProperty);
            set => SetValue(AutoGenerateColumnsProperty, value);
        }

        public DataGridUserEditMode UserEditMode
        {
            get => (DataGridUserEditMode)GetValue(UserEditModeProperty);
            set => SetValue(UserEditModeProperty, value);
        }

        public DataGridUserSortMode UserSortMode
        {
            get => (DataGridUserSortMode)GetValue(UserSortModeProperty);
            set => SetValue(UserSortModeProperty, value);
        }

        public DataGridUserFilterMode UserFilterMode
        {
            get => (DataGridUserFilterMode)GetValue(UserFilterModeProperty);
            set => SetValue(UserFilterModeProperty, value);
        }

        public DataGridUserGroupMode UserGroupMode
        {
            get => (DataGridUserGroupMode)GetValue(UserGroupModeProperty);
            set => SetValue(UserGroupModeProperty, value);
        }

        public ObservableCollection<DataGridColumn> Columns => (ObservableCollection<DataGridColumn>)GetValue(ColumnsProperty);

        void OnItemsSourceChanged(INotifyCollectionChanged oldSource, INotifyCollectionChanged newSource)
        {
            if (oldSource != null) oldSource.CollectionChanged -= OnSourceChanged;
            if (newSource != null) newSource.CollectionChanged += OnSourceChanged;
            Rebuild();
        }

        void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        void Rebuild()
        {
            // Every change clears and realises every header and cell again, for all items at once.
            // Telerik's RadDataGrid virtualises its rows and realises only those in view.
            _grid.Children.Clear();
            _grid.RowDefinitions.Clear();
            _grid.ColumnDefinitions.Clear();
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            for (var c = 0; c < Columns.Count; c++)
            {
                _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                var header = new Label { Text = Columns[c].HeaderText, FontAttributes = FontAttributes.Bold };
                Grid.SetColumn(header, c);
                _grid.Children.Add(header);
            }

            var row = 1;
            foreach (var item in ItemsSource ?? new object[0])
            {
                _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                for (var c = 0; c < Columns.Count; c++)
                {
                    var cell = Columns[c].CreateCell(item);
                    Grid.SetRow(cell, row);
                    Grid.SetColumn(cell, c);
                    _grid.Children.Add(cell);
                }
                row++;
            }
        }
    }
}
