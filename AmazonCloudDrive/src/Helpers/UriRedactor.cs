using System;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// A URI fit for logs: scheme, host and path only; the query (ids, tokens, names) is hidden.
    /// </summary>
    public class UriRedactor : IUriRedactor
    {
        public string RedactUri(Uri uri)
        {
            if (uri == null) return null;
            if (!uri.IsAbsoluteUri) return uri.OriginalString.Split('?')[0];

            var redacted = uri.GetLeftPart(UriPartial.Path);
            return string.IsNullOrEmpty(uri.Query) ? redacted : redacted + "?[redacted]";
        }
    }
}
