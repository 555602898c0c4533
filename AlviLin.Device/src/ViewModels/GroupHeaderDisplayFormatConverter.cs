/*
 * Turns a list view group header context into its key followed by its item count, e.g. key "Open"
 * with three items gives "Open (3 Jobs)".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Telerik.XamarinForms.DataControls.ListView;

namespace AlviLin.Device.ViewModels
{
    public class GroupHeaderDisplayFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is GroupHeaderContext context)
            {
                return $"{context.Key} ({((IReadOnlyList<object>)context.Items).Count} Jobs)";
            }
            // Any value other than a group header context passes through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
