/*
 * Parses an app-scheme URL into a handler name taken from the host and an event name taken from
 * the single path segment.
 */
using JetBrains.Annotations;
using NullGuard;
using System;

namespace Amazon.CloudDrive.Infrastructure.Url
{
    public class PhotosRequest
    {
        private const string AppScheme = "amazonphotos";

        private PhotosRequest(string handlerName, string eventName)
        {
            HandlerName = handlerName;
            EventName = eventName;
        }

        public string HandlerName { get; }

        public string EventName { get; }

        /// <summary>
        /// Returns null for an empty URL, a URL that cannot be parsed, any other scheme, or a path
        /// that is not exactly one segment deep.
        /// </summary>
        [CanBeNull]
        public static PhotosRequest FromURL(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;

            //Mac passes lower case scheme.
            if (!Uri.TryCreate(url.ToLower(), UriKind.Absolute, out var uri))
                return null;
            if (!uri.Scheme.Equals(AppScheme, StringComparison.OrdinalIgnoreCase))
                return null;

            if (uri.Segments.Length != 2)
                return null;

            return new PhotosRequest(uri.Host, uri.Segments[1]);
        }
    }
}
