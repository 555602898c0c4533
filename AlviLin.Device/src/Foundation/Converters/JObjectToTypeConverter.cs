/*
 * Converts a binding value that is a Newtonsoft JObject into a T by deserializing it; any other
 * input, including null, gives default(T).
 */
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;

namespace AlviLin.Device.Foundation.Converters
{
    public class JObjectToTypeConverter<T> : IValueConverter
    {

        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is JObject json)
            {
                return json.ToObject<T>();
            }

            return default(T);
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Always throws, so only one-way bindings can use this converter.
            throw new NotImplementedException($"Cannot revert {targetType} back to JObject");
        }
    }
}
