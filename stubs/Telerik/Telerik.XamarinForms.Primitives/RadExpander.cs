// Stands in for Telerik UI for Xamarin (RadExpander, ExpanderHeader), written from this app's callers: the
// header stays shown, a tap on it opens or closes the content below it.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    /// <summary>The header of a RadExpander; it shows the view it holds (a Label in this app).</summary>
    public class ExpanderHeader : ContentView
    {
    }

    /// <summary>
    /// Lays out the header above the content. The content is shown only while IsExpanded is set;
    /// a tap on the header flips IsExpanded.
    /// </summary>
    public class RadExpander : StackLayout
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(ExpanderHeader), typeof(RadExpander), null,
                propertyChanged: (b, o, n) => ((RadExpander)b).OnHeaderChanged((ExpanderHeader)o, (ExpanderHeader)n));

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(RadExpander), null,
                propertyChanged: (b, o, n) => ((RadExpander)b).OnContentChanged((View)o, (View)n));

        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(RadExpander), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RadExpander)b).ShowContent());

        readonly TapGestureRecognizer _headerTap = new TapGestureRecognizer();

        public RadExpander()
        {
            Spacing = 0;
            _headerTap.Tapped += (s, e) => IsExpanded = !IsExpanded;
        }

        public ExpanderHeader Header
        {
            get => (ExpanderHeader)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        void OnHeaderChanged(ExpanderHeader oldHeader, ExpanderHeader newHeader)
        {
            if (oldHeader != null)
            {
                oldHeader.GestureRecognizers.Remove(_headerTap);
                Children.Remove(oldHeader);
            }
            if (newHeader != null)
            {
                newHeader.GestureRecognizers.Add(_headerTap);
                Children.Insert(0, newHeader);
            }
        }

        void OnContentChanged(View oldContent, View newContent)
        {
            if (oldContent != null)
            {
                Children.Remove(oldContent);
            }
            if (newContent != null)
            {
                Children.Add(newContent);
                ShowContent();
            }
        }

        void ShowContent()
        {
            if (Content != null)
            {
                Content.IsVisible = IsExpanded;
            }
        }
    }
}
