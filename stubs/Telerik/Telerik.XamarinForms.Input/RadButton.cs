// Stands in for Telerik UI for Xamarin (RadButton), written from this app's callers: a Xamarin.Forms Button
// that also shows a background image.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    public class RadButton : Button
    {
        public static readonly BindableProperty BackgroundImageProperty =
            BindableProperty.Create(nameof(BackgroundImage), typeof(ImageSource), typeof(RadButton), null,
                propertyChanged: (b, o, n) => ((RadButton)b).ImageSource = (ImageSource)n);

        public static readonly BindableProperty HorizontalContentAlignmentProperty =
            BindableProperty.Create(nameof(HorizontalContentAlignment), typeof(TextAlignment), typeof(RadButton), TextAlignment.Center);

        /// <summary>Where the button's text sits horizontally; a renderer lays the content out by it.</summary>
        public TextAlignment HorizontalContentAlignment
        {
            get => (TextAlignment)GetValue(HorizontalContentAlignmentProperty);
            set => SetValue(HorizontalContentAlignmentProperty, value);
        }

        /// <summary>The image drawn on the button (shown through Button.ImageSource).</summary>
        public ImageSource BackgroundImage
        {
            get => (ImageSource)GetValue(BackgroundImageProperty);
            set => SetValue(BackgroundImageProperty, value);
        }
    }
}
