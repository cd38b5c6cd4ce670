using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Web;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    /// <summary>
    /// Builds URL query strings from name/value pairs or from the [QueryParameter] properties of
    /// a request object.
    /// </summary>
    public static class QueryParameterExtensions
    {
        /// <summary>
        /// "a=1&amp;b=2", values URL-encoded, null values left out; no leading '?'.
        /// </summary>
        public static string ToUrlEncodedQuery(this NameValueCollection query)
        {
            if (query == null)
            {
                return string.Empty;
            }
            return string.Join("&", query.AllKeys
                .Where(k => k != null && query[k] != null)
                .Select(k => HttpUtility.UrlEncode(k) + "=" + HttpUtility.UrlEncode(query[k])));
        }

        /// <summary>
        /// "?name=value&amp;..." from the non-null [QueryParameter] properties; an empty string when
        /// none is set.
        /// </summary>
        public static string ToUrlEncodedQuery<T>(this T request)
        {
            var query = new NameValueCollection();
            foreach (var property in request.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var attribute = property.GetCustomAttribute<QueryParameterAttribute>();
                var value = attribute == null ? null : property.GetValue(request);
                if (value != null)
                {
                    query.Add(attribute.PropertyName, value is bool b ? b.ToString().ToLowerInvariant() : value.ToString());
                }
            }
            var encoded = query.ToUrlEncodedQuery();
            return encoded.Length == 0 ? string.Empty : "?" + encoded;
        }
    }
}
