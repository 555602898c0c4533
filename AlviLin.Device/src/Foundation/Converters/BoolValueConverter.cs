using System;
using System.Globalization;
using Xamarin.Forms;

namespace AlviLin.Device.Foundation.Converters
{
    /// <summary>
    /// Reads a stored item value as a bool: only "true" (any case) is true. Writes the bool back as
    /// "True" or "False".
    /// </summary>
    public class BoolValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b) return b;
            return (value as string ?? "").Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return $"{value is bool b && b}";
        }
    }
}
