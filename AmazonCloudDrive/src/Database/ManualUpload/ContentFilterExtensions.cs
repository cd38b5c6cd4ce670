/*
 * Decides whether a file belongs to a content filter by classifying its path as image or video,
 * counting sidecar files with their media kind, and narrows the Everything filter to photos and
 * videos.
 */
using System;
using Amazon.CloudDrive.Helpers.SupportedContentTypes;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    public static class ContentFilterExtensions
    {
        public static bool Matches(this ContentFilter filter, UploadRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            return filter.Matches(record.Path);
        }

        public static bool Matches(this ContentFilter filter, string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // Image types are checked before video types. A path of neither kind returns false
            // whatever the filter, so files outside these media kinds never match here.
            if (SupportedMimeMapping.IsImageType(path) || SupportedMimeMapping.IsImageSidecar(path))
            {
                return filter.HasFlag(ContentFilter.Photos);
            }
            else if (SupportedMimeMapping.IsVideoType(path) || SupportedMimeMapping.IsVideoSidecar(path))
            {
                return filter.HasFlag(ContentFilter.Videos);
            }

            return false;
        }

        public static ContentFilter ForMediaOnly(this ContentFilter filter)
        {
            // Only Everything is rewritten; any other value, combinations included, comes back
            // unchanged.
            if (filter == ContentFilter.Everything)
            {
                return ContentFilter.PhotosAndVideo;
            }

            return filter;
        }
    }
}
