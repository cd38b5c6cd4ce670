/*
 * Builds a URL query string from a NameValueCollection, one escaped pair per value.
 */
using System;
using System.Collections.Specialized;
using System.Linq;

namespace Amazon.CloudDrive.Helpers
{
    public static class NameValueCollectionExtensions
    {
        /// <summary>
        /// "?a=1&amp;b=x%20y": every key and value URL-encoded; empty for no values.
        /// </summary>
        public static string ToQueryString(this NameValueCollection parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            // Each value of a key gives its own pair, e.g. a = {1, 2} gives "?a=1&a=2"; a null key
            // or value becomes empty.
            var pairs = parameters.AllKeys
                .SelectMany(key => (parameters.GetValues(key) ?? Array.Empty<string>())
                    .Select(value => Uri.EscapeDataString(key ?? string.Empty) + "=" + Uri.EscapeDataString(value ?? string.Empty)))
                .ToArray();
            return pairs.Length == 0 ? string.Empty : "?" + string.Join("&", pairs);
        }
    }
}
