/*
 * Extension helpers for NSUrl. They cover image detection by file extension, reading size,
 * directory and creation-date resources with fallback values, converting a URL to a
 * LocalFileSystemObject, and looking up query parameters. The resource readers return 0, false or
 * DateTimeOffset.MinValue when a value can't be read, and ToFileSystemObject builds on the first
 * two.
 */
using System;
using System.Net;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FileSystem.Model;
using AppKit;
using CoreGraphics;
using JetBrains.Annotations;

namespace Foundation
{
    public static class NSUrlExtensions
    {
        public static bool IsImage(this NSUrl url)
        {
            _ = url ?? throw new ArgumentNullException(nameof (url));
            // The decision rests only on the path extension, not on the file's contents.
            var extension = url.PathExtension;
            // Maps the extension to its preferred uniform type identifier and checks whether that
            // type conforms to the image type.
            var utType = MobileCoreServices.UTType.CreatePreferredIdentifier(MobileCoreServices.UTType.TagClassFilenameExtension.ToString(), extension, null);
            return MobileCoreServices.UTType.ConformsTo(utType, MobileCoreServices.UTType.Image);
        }

        public static bool IsImage(this NSUrl url, [CanBeNull] out NSImage image)
        {
            _ = url ?? throw new ArgumentNullException(nameof (url));
            // Assigned first so the out value is null on every false return.
            image = null;
            if (!IsImage(url))
            {
                return false;
            }
            try
            {
                image = new NSImage(url);
                return true;
            }
            catch (Exception exception)
            {
                App.Logger.Debug(exception, "Failed to create image from url {0}", url);
                return false;
            }
        }

        public static long FileSize(this NSUrl fileUrl)
        {
            _ = fileUrl ?? throw new ArgumentNullException(nameof (fileUrl));
            // Returns 0 when the resource can't be read or isn't an NSNumber.
            return fileUrl.TryGetResource(NSUrl.FileSizeKey, out var size) && size is NSNumber number ? number.LongValue : 0L;
        }

        public static bool IsDirectory(this NSUrl fileUrl)
        {
            _ = fileUrl ?? throw new ArgumentNullException(nameof (fileUrl));
            return fileUrl.TryGetResource(NSUrl.IsDirectoryKey, out var isDirectory) && isDirectory is NSNumber number && number.BoolValue;
        }

        public static DateTimeOffset CreatedDate(this NSUrl fileUrl)
        {
            _ = fileUrl ?? throw new ArgumentNullException(nameof (fileUrl));
            // The cast to long drops the fractional seconds, so 12.9 seconds becomes 12. A missing
            // date yields DateTimeOffset.MinValue.
            return fileUrl.TryGetResource(NSUrl.CreationDateKey, out var creationDate) && creationDate is NSDate date ? DateTimeOffset.FromUnixTimeSeconds((long) date.SecondsSince1970) : DateTimeOffset.MinValue;
        }

        public static IFileSystemObject ToFileSystemObject(this NSUrl fileUrl)
        {
            _ = fileUrl ?? throw new ArgumentNullException(nameof (fileUrl));
            var file = new LocalFileSystemObject
            {
                Path = fileUrl.Path,
                Size = fileUrl.FileSize(),
                TargetType = fileUrl.IsDirectory() ? TargetType.Folder : TargetType.File
            };
            return file ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Returns the value of the first parameter whose key equals paramKey, compared
        /// case-sensitively, or an empty string when there is no query or no match.
        /// </summary>
        public static string GetParameterValue(this NSUrl url, string paramKey)
        {
            _ = url ?? throw new ArgumentNullException(nameof (url));
            _ = paramKey ?? throw new ArgumentNullException(nameof (paramKey));

            if (url.Query == null)
            {
                return string.Empty;
            }

            // The whole query is decoded before splitting, so encoded separators act as real ones.
            // For example, "a=1&b=x%3Dy" decodes to "a=1&b=x=y", and looking up b returns "x".
            var paramsAndValue = WebUtility.UrlDecode(url.Query);
            if (!string.IsNullOrEmpty(paramsAndValue))
            {
                var parameters = paramsAndValue.Split('&');
                foreach (var parameter in parameters)
                {
                    var p = parameter.Split('=');
                    // Parameters with no '=' are skipped.
                    if (p.Length >= 2)
                    {
                        if (p[0] == paramKey)
                        {
                            return p[1];
                        }
                    }
                }
            }

            return string.Empty;
        }
    }
}
