using System;
using System.Globalization;
using AlviLin.Device.Foundation.MarkupExtensions;
using Xamarin.Forms;

namespace AlviLin.Device.Foundation.Converters
{
    /// <summary>
    /// Turns an image path into the embedded-resource image it names, the way ImageResource does
    /// in XAML.
    /// </summary>
    public class ResourceImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var path = value as string;
            if (string.IsNullOrWhiteSpace(path)) return null;
            return new ImageResourceExtension { Source = path }.ProvideValue(null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
