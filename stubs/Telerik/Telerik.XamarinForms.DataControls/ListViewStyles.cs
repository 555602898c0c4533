// Stands in for Telerik UI for Xamarin (ListViewItemStyle, ListViewGridLayout, SelectionMode), written from
// this app's callers.
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls.ListView
{
    /// <summary>How many items a tap may select.</summary>
    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    /// <summary>The side of an item its border is drawn on.</summary>
    public enum ItemBorderLocation
    {
        None,
        Left,
        Top,
        Right,
        Bottom,
        All
    }

    /// <summary>Background and border of every item of a RadListView.</summary>
    public class ListViewItemStyle : BindableObject
    {
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(ListViewItemStyle), Color.Default);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ListViewItemStyle), Color.Default);

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(ListViewItemStyle), 0d);

        public static readonly BindableProperty BorderLocationProperty =
            BindableProperty.Create(nameof(BorderLocation), typeof(ItemBorderLocation), typeof(ListViewItemStyle), ItemBorderLocation.None);

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public ItemBorderLocation BorderLocation
        {
            get => (ItemBorderLocation)GetValue(BorderLocationProperty);
            set => SetValue(BorderLocationProperty, value);
        }

        /// <summary>The border as a padding around the item.</summary>
        internal Thickness BorderThickness
        {
            get
            {
                var w = BorderWidth;
                switch (BorderLocation)
                {
                    case ItemBorderLocation.Left: return new Thickness(w, 0, 0, 0);
                    case ItemBorderLocation.Top: return new Thickness(0, w, 0, 0);
                    case ItemBorderLocation.Right: return new Thickness(0, 0, w, 0);
                    case ItemBorderLocation.Bottom: return new Thickness(0, 0, 0, w);
                    case ItemBorderLocation.All: return new Thickness(w);
                    default: return new Thickness(0);
                }
            }
        }
    }

    /// <summary>How a RadListView places its items; without one they are stacked one per row.</summary>
    public abstract class ListViewLayoutBase : BindableObject
    {
        public static readonly BindableProperty ItemLengthProperty =
            BindableProperty.Create(nameof(ItemLength), typeof(double), typeof(ListViewLayoutBase), -1d);

        public static readonly BindableProperty VerticalItemSpacingProperty =
            BindableProperty.Create(nameof(VerticalItemSpacing), typeof(double), typeof(ListViewLayoutBase), 0d);

        /// <summary>Height of each item; -1 lets the item size itself.</summary>
        public double ItemLength
        {
            get => (double)GetValue(ItemLengthProperty);
            set => SetValue(ItemLengthProperty, value);
        }

        public double VerticalItemSpacing
        {
            get => (double)GetValue(VerticalItemSpacingProperty);
            set => SetValue(VerticalItemSpacingProperty, value);
        }
    }

    /// <summary>Places the items in rows of SpanCount columns.</summary>
    public class ListViewGridLayout : ListViewLayoutBase
    {
        public static readonly BindableProperty SpanCountProperty =
            BindableProperty.Create(nameof(SpanCount), typeof(int), typeof(ListViewGridLayout), 1);

        public static readonly BindableProperty HorizontalItemSpacingProperty =
            BindableProperty.Create(nameof(HorizontalItemSpacing), typeof(double), typeof(ListViewGridLayout), 0d);

        public int SpanCount
        {
            get => (int)GetValue(SpanCountProperty);
            set => SetValue(SpanCountProperty, value);
        }

        public double HorizontalItemSpacing
        {
            get => (double)GetValue(HorizontalItemSpacingProperty);
            set => SetValue(HorizontalItemSpacingProperty, value);
        }
    }
}
