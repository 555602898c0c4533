// Stand-in for Prism (Prism.Forms), written from this app's callers: the values handed to pages'
// view models when navigating, from NavigationParameters.Add and from a segment's query string.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Prism.Common;

namespace Prism.Navigation
{
    public interface INavigationParameters : IParameters
    {
    }

    /// <summary>
    /// Only Add, GetValue and ToString exist here, and the query constructor is internal; Prism's
    /// class also has ContainsKey, TryGetValue, GetValues, Count, Keys and an indexer.
    /// </summary>
    public class NavigationParameters : INavigationParameters
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public NavigationParameters()
        {
        }

        /// <summary>Reads "a=1&amp;b=2" (a leading '?' is allowed); values stay strings.</summary>
        internal NavigationParameters(string query)
        {
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var at = pair.IndexOf('=');
                var key = Uri.UnescapeDataString(at < 0 ? pair : pair.Substring(0, at));
                var value = at < 0 ? null : Uri.UnescapeDataString(pair.Substring(at + 1));
                Add(key, value);
            }
        }

        internal IEnumerable<KeyValuePair<string, object>> Entries => _entries;

        public void Add(string key, object value)
        {
            _entries.Add(new KeyValuePair<string, object>(key, value));
        }

        public T GetValue<T>(string key)
        {
            foreach (var entry in _entries)
            {
                if (entry.Key != key)
                    continue;
                if (entry.Value is T typed)
                    return typed;
                if (entry.Value == null)
                    return default;

                // Query-string values arrive as text, e.g. "true" read as bool.
                var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (target == typeof(string))
                    return (T)(object)Convert.ToString(entry.Value, System.Globalization.CultureInfo.InvariantCulture);
                if (entry.Value is string text)
                    return (T)TypeDescriptor.GetConverter(target).ConvertFromInvariantString(text);
                return (T)Convert.ChangeType(entry.Value, target, System.Globalization.CultureInfo.InvariantCulture);
            }
            return default;
        }

        /// <summary>The query-string form, e.g. "?jobId=12&amp;status=3".</summary>
        public override string ToString()
        {
            if (_entries.Count == 0)
                return string.Empty;
            return "?" + string.Join("&", _entries.Select(e =>
                $"{Uri.EscapeDataString(e.Key)}={Uri.EscapeDataString(Convert.ToString(e.Value, System.Globalization.CultureInfo.InvariantCulture) ?? "")}"));
        }
    }
}
