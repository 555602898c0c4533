// Stands in for Telerik UI for Xamarin (RadPopup and its RadPopup.Popup attached property), written from
// this app's callers: while IsOpen is set, the popup's content is laid over the layout it is attached to.
using System;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    /// <summary>
    /// A popup attached to a layout through RadPopup.Popup. It takes the binding context of that layout.
    /// Opening it adds an overlay (OutsideBackgroundColor, the content on top) as the layout's last
    /// child, spanning all its rows and columns; closing it removes the overlay. IsModal tells the
    /// screen that only the popup takes touches while it is open.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class RadPopup : Element
    {
        public static readonly BindableProperty PopupProperty =
            BindableProperty.CreateAttached("Popup", typeof(RadPopup), typeof(RadPopup), null,
                propertyChanged: (b, o, n) =>
                {
                    ((RadPopup)o)?.Detach();
                    ((RadPopup)n)?.Attach(b as VisualElement);
                });

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(RadPopup), null,
                propertyChanged: (b, o, n) => ((RadPopup)b)._overlay.Content = (View)n);

        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(RadPopup), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RadPopup)b).Show());

        public static readonly BindableProperty IsModalProperty =
            BindableProperty.Create(nameof(IsModal), typeof(bool), typeof(RadPopup), false);

        public static readonly BindableProperty OutsideBackgroundColorProperty =
            BindableProperty.Create(nameof(OutsideBackgroundColor), typeof(Color), typeof(RadPopup), Color.Default,
                propertyChanged: (b, o, n) => ((RadPopup)b)._overlay.BackgroundColor = (Color)n);

        readonly ContentView _overlay = new ContentView();
        VisualElement _host;

        public static RadPopup GetPopup(BindableObject bindable) => (RadPopup)bindable.GetValue(PopupProperty);

        public static void SetPopup(BindableObject bindable, RadPopup value) => bindable.SetValue(PopupProperty, value);

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public bool IsModal
        {
            get => (bool)GetValue(IsModalProperty);
            set => SetValue(IsModalProperty, value);
        }

        public Color OutsideBackgroundColor
        {
            get => (Color)GetValue(OutsideBackgroundColorProperty);
            set => SetValue(OutsideBackgroundColorProperty, value);
        }

        void Attach(VisualElement host)
        {
            _host = host;
            if (host == null) return;
            Parent = host;
            host.BindingContextChanged += OnHostBindingContextChanged;
            SetInheritedBindingContext(this, host.BindingContext);
            Show();
        }

        void Detach()
        {
            if (_host == null) return;
            _host.BindingContextChanged -= OnHostBindingContextChanged;
            (_host as Layout<View>)?.Children.Remove(_overlay);
            Parent = null;
            _host = null;
        }

        void OnHostBindingContextChanged(object sender, EventArgs e)
        {
            SetInheritedBindingContext(this, _host.BindingContext);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetInheritedBindingContext(_overlay, BindingContext);
        }

        void Show()
        {
            if (!(_host is Layout<View> layout)) return;
            var shown = layout.Children.Contains(_overlay);
            if (IsOpen && !shown)
            {
                if (layout is Grid grid)
                {
                    Grid.SetRowSpan(_overlay, Math.Max(1, grid.RowDefinitions.Count));
                    Grid.SetColumnSpan(_overlay, Math.Max(1, grid.ColumnDefinitions.Count));
                }
                layout.Children.Add(_overlay);
            }
            else if (!IsOpen && shown)
            {
                layout.Children.Remove(_overlay);
                // Out of the tree the content keeps the popup's context, so its bindings stay live.
                SetInheritedBindingContext(_overlay, BindingContext);
            }
        }
    }
}
