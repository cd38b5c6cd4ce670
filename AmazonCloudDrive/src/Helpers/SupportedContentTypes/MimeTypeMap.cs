/*
 * Maps file extensions to the icon names of the transfer lists and, separately, groups supported
 * extensions by content type. The icon table is inverted once, at type initialization, into an
 * extension-to-icon lookup. The content-type lists are built from SupportedMimeMapping on the
 * first read of LazyContentMap.Value and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Helpers.SupportedContentTypes
{
    /// <summary>
    /// The icon a file gets in the transfer lists, by extension: the names UIExtensions maps to
    /// images (img_file, vid_file, doc_file, ...), "default" for the others.
    /// </summary>
    public static class MimeTypeMap
    {
        private static readonly IReadOnlyDictionary<string, string> IconTypes = Build(new Dictionary<string, string[]>
        {
            ["img_file"] = new[] { "jpg", "jpeg", "png", "gif", "bmp", "tif", "tiff", "heic", "heif", "webp", "raw", "cr2", "nef", "arw", "dng", "psd", "svg" },
            ["vid_file"] = new[] { "mp4", "mov", "m4v", "avi", "mkv", "wmv", "mpg", "mpeg", "3gp", "webm", "mts" },
            ["mp3_file"] = new[] { "mp3", "m4a", "wav", "aac", "flac", "ogg", "wma", "aiff" },
            ["pdf_file"] = new[] { "pdf" },
            ["doc_file"] = new[] { "doc", "docx", "pages", "odt", "rtf" },
            ["xls_file"] = new[] { "xls", "xlsx", "numbers", "ods", "csv" },
            ["ppt_file"] = new[] { "ppt", "pptx", "key", "odp" },
            ["txt_file"] = new[] { "txt", "md", "log" },
            ["markup_file"] = new[] { "htm", "html", "xml", "json" },
            ["zip_file"] = new[] { "zip", "rar", "7z", "gz", "tar", "tgz", "bz2", "dmg" },
            ["app_file"] = new[] { "app", "exe", "pkg", "msi" }
        });

        /// <summary>
        /// The supported extensions, with their dot, by content type (image, video, and the
        /// sidecars of both), read once from the supported content types.
        /// </summary>
        public static readonly Lazy<IReadOnlyDictionary<ContentType, IEnumerable<string>>> LazyContentMap =
            new Lazy<IReadOnlyDictionary<ContentType, IEnumerable<string>>>(() =>
            {
                // Materialized once so each category filter below walks the same list; entries
                // without categories match none.
                var all = SupportedMimeMapping.AllSupportedExtensions.ToList();
                // An extension joins a list when any of its categories is among those given, so
                // one in both image_sidecar and video_sidecar is listed once under Sidecar; each
                // key gets a leading dot.
                IEnumerable<string> With(params string[] categories) =>
                    all.Where(e => e.Value.Categories != null && e.Value.Categories.Any(categories.Contains)).Select(e => "." + e.Key).ToList();
                return new Dictionary<ContentType, IEnumerable<string>>
                {
                    [ContentType.Image] = With("image"),
                    [ContentType.Video] = With("video"),
                    [ContentType.Sidecar] = With("image_sidecar", "video_sidecar")
                };
            });

        public static string GetIconType(string extension)
        {
            // Leading dots are dropped and the lookup ignores case, so ".JPG" and "jpg" both give
            // img_file; null or an unknown extension gives "default".
            var key = (extension ?? string.Empty).TrimStart('.');
            return IconTypes.TryGetValue(key, out var iconType) ? iconType : "default";
        }

        /// <summary>
        /// Inverts icon → extensions into extension → icon with a case-insensitive comparer; an
        /// extension listed under two icons keeps whichever the loop reaches last.
        /// </summary>
        private static IReadOnlyDictionary<string, string> Build(Dictionary<string, string[]> extensionsByIcon)
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in extensionsByIcon)
            {
                foreach (var extension in pair.Value)
                {
                    map[extension] = pair.Key;
                }
            }

            return map;
        }
    }
}
