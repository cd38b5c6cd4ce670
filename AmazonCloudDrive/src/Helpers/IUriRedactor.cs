using System;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Interface for redacting information from URIs.
    /// </summary>
    public interface IUriRedactor
    {
        /// <summary>
        /// Redacts sensitive tokens in URI.
        /// </summary>
        /// <param name="uri">Uri to redact.</param>
        /// <returns>Redacted url with opaque tokens.</returns>
        string RedactUri(Uri uri);
    }
}
