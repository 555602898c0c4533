using System;
using System.Globalization;

namespace AlviLin.Device.Foundation.Converters
{
    /// <summary>
    /// Dates and times are stored as UTC strings in the round-trip ("o") form and shown in local time.
    /// </summary>
    public static class DateValueConverter
    {
        /// <summary>
        /// The local date and time of a stored value, or null when it does not parse.
        /// </summary>
        public static DateTime? ConvertToLocalDate(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date) ||
                DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.RoundtripKind, out date))
                return ConvertToLocalDate(date);
            return null;
        }

        /// <summary>
        /// A value without a kind counts as UTC, as the server sends it.
        /// </summary>
        public static DateTime? ConvertToLocalDate(DateTime? value)
        {
            if (!value.HasValue)
                return null;
            var date = value.Value;
            if (date.Kind == DateTimeKind.Unspecified)
                date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            return date.ToLocalTime();
        }

        /// <summary>
        /// A local date (any form that parses) as a UTC round-trip string; null when it does not parse.
        /// </summary>
        public static string ConvertToUtcDateTime(string localValue)
        {
            if (string.IsNullOrWhiteSpace(localValue))
                return null;
            if (!DateTime.TryParse(localValue, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date) &&
                !DateTime.TryParse(localValue, CultureInfo.CurrentCulture, DateTimeStyles.RoundtripKind, out date))
                return null;
            if (date.Kind == DateTimeKind.Unspecified)
                date = DateTime.SpecifyKind(date, DateTimeKind.Local);
            return date.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A local time of day (e.g. "14:30:00") on today's date, as a UTC round-trip string; a value
        /// that is already a date is converted as a date.
        /// </summary>
        public static string ConvertToUtcTime(string localTime)
        {
            if (TimeSpan.TryParse(localTime, CultureInfo.InvariantCulture, out var time))
                return ConvertToUtcDateTime(DateTime.Today.Add(time).ToString("o", CultureInfo.InvariantCulture));
            return ConvertToUtcDateTime(localTime);
        }

        /// <summary>
        /// The local date part of a stored value as dd-MM-yyyy, or null.
        /// </summary>
        public static string GetDatePartFromUtc(string value)
        {
            return ConvertToLocalDate(value)?.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The parsed value, or DateTime.MinValue when it does not parse.
        /// </summary>
        public static DateTime TryParseDate(string value)
        {
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.MinValue;
        }
    }
}
