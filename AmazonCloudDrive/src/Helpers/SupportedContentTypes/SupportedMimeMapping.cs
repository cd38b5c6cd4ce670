/*
 * Classifies files by extension using a JSON table embedded in the assembly, loaded once on first
 * use into a static dictionary. The table is keyed by lower-case extension without its dot, and
 * each entry lists categories such as image or video_sidecar. The Is* queries test a single
 * category. GetContentType picks one result in a fixed order of precedence. Instance calls through
 * IMimeMapping forward to the same statics, so both routes give the same answers.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FileSystem.Model;
using JetBrains.Annotations;
using Newtonsoft.Json;
using NullGuard;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Amazon.CloudDrive.Helpers.SupportedContentTypes
{
    /// <summary>
    /// Shape of the embedded JSON document. The loader reads only SupportedExtensionsMap.
    /// </summary>
    public class SupportedContentTypes
    {
        [JsonProperty("supported_content_types_prefix")]
        public ISet<string> SupportedContentTypesPrefix { get; set; }

        [JsonProperty("supported_extensions")]
        public IDictionary<string, SupportedExtension> SupportedExtensionsMap { get; set; }
    }

    /// <summary>
    /// One table entry. Categories holds lower-case labels that are matched exactly against the
    /// type constants below.
    /// </summary>
    public class SupportedExtension
    {
        [JsonProperty("ext")]
        public string Extension { get; set; }

        [JsonProperty("mime_type")]
        public string MimeType { get; set; }

        [JsonProperty("categories")]
        public List<string> Categories { get; set; }
    }

    public class SupportedMimeMapping : IMimeMapping
    {
        private const string ImageType = "image";
        private const string ImageSidecarType = "image_sidecar";
        private const string VideoType = "video";
        private const string VideoSidecarType = "video_sidecar";

        /// <summary>
        /// Cache filled on the first read of SupportedExtensions and reused afterwards. Every
        /// lookup in this class goes through that property.
        /// </summary>
        private static IDictionary<string, SupportedExtension> _supportedExtensions;
        private static IDictionary<string, SupportedExtension> SupportedExtensions =>
            _supportedExtensions ?? (_supportedExtensions = LoadSupportedExtensions());

        /// <summary>
        /// Every supported extension (key without its dot) with its categories.
        /// </summary>
        internal static IEnumerable<KeyValuePair<string, SupportedExtension>> AllSupportedExtensions => SupportedExtensions;

        bool IMimeMapping.IsImageType(string fileName) => IsImageType(fileName);
        bool IMimeMapping.IsImageSidecar(string fileName) => IsImageSidecar(fileName);
        bool IMimeMapping.IsVideoType(string fileName) => IsVideoType(fileName);
        bool IMimeMapping.IsVideoSidecar(string fileName) => IsVideoSidecar(fileName);
        bool IMimeMapping.IsOtherType(string fileName) => IsOtherType(fileName);
        ContentType IMimeMapping.GetContentType(string fileName) => GetContentType(fileName);

        public static bool IsImageType(string fileName) => CompareType(fileName, ImageType);
        public static bool IsImageSidecar(string fileName) => CompareType(fileName, ImageSidecarType);
        public static bool IsVideoType(string fileName) => CompareType(fileName, VideoType);
        public static bool IsVideoSidecar(string fileName) => CompareType(fileName, VideoSidecarType);
        /// <summary>
        /// True for unknown or extensionless names too, because those match no category; for
        /// example, "notes" fails all four checks and counts as other. GetContentType reports None
        /// for the same names.
        /// </summary>
        public static bool IsOtherType(string fileName) =>
            !IsImageType(fileName) && !IsImageSidecar(fileName) && !IsVideoType(fileName) && !IsVideoSidecar(fileName);

        /// <summary>
        /// When the resource is missing, this returns an empty map, so every lookup fails and every
        /// file counts as unsupported.
        /// </summary>
        private static IDictionary<string, SupportedExtension> LoadSupportedExtensions()
        {
            var assembly = Assembly.GetExecutingAssembly();
            using var stream = assembly.GetManifestResourceStream("Amazon.CloudDrive.Helpers.SupportedContentTypes.supported-content-types.json");
            if (stream == null)
            {
                return new Dictionary<string, SupportedExtension>();
            }

            using var reader = new StreamReader(stream);
            // The whole JSON text is lower-cased before parsing, so keys and categories are
            // lower-case. This is why lookups lower-case the extension and why the constants are
            // lower-case.
            var content = reader.ReadToEnd().ToLowerInvariant();

            var supportedContentTypes = JsonConvert.DeserializeObject<Helpers.SupportedContentTypes.SupportedContentTypes>(content);
            return supportedContentTypes.SupportedExtensionsMap;
        }

        /// <summary>
        /// Returns false for unknown extensions. Otherwise it runs a case-sensitive membership test
        /// on the entry's categories.
        /// </summary>
        private static bool CompareType(string fileName, string type)
        {
            var metadata = GetSupportedExtension(fileName);
            if (metadata is null) return false;

            return metadata.Categories.Contains(type);
        }

        [CanBeNull]
        public static SupportedExtension GetSupportedExtension(string fileName)
        {
            // Null or empty extensions return null before the table is touched.
            var ext = PathEx.GetExtension(fileName);
            if (string.IsNullOrEmpty(ext)) return null;

            // Substring(1) drops the leading dot, so ".JPG" is looked up as "jpg".
            SupportedExtensions.TryGetValue(ext.ToLowerInvariant().Substring(1), out SupportedExtension metadata);
            return metadata;
        }

        /// <summary>
        /// Folders give None. Files whose name gives None, whether they have no extension or an
        /// unlisted one, are reported as Other, so this overload returns None only for folders.
        /// </summary>
        public static ContentType GetContentType(IFileSystemObject fso)
        {
            if (fso == null) throw new ArgumentNullException(nameof(fso));

            if (fso.TargetType == TargetType.Folder)
            {
                return ContentType.None;
            }

            var contentType = GetContentType(fso.Path);
            if (contentType != ContentType.None)
            {
                return contentType;
            }
            return ContentType.Other;
        }

        /// <summary>
        /// None means no extension or an extension absent from the table. Other means the extension
        /// is listed but has none of the four categories.
        /// </summary>
        public static ContentType GetContentType(string filePath)
        {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));

            if (string.IsNullOrEmpty(PathEx.GetExtension(filePath)))
            {
                return ContentType.None;
            }

            var supportedExtension = GetSupportedExtension(filePath);
            if (supportedExtension == null)
            {
                //File type is not in our supported list
                return ContentType.None;
            }

            // Precedence is image, image sidecar, video, video sidecar. An entry listing both
            // image and video yields Image, and both sidecar kinds map to Sidecar.
            List<string> categories = supportedExtension.Categories;
            if (categories.Contains(ImageType))
            {
                return ContentType.Image;
            }
            if (categories.Contains(ImageSidecarType))
            {
                return ContentType.Sidecar;
            }
            if (categories.Contains(VideoType))
            {
                return ContentType.Video;
            }
            if (categories.Contains(VideoSidecarType))
            {
                return ContentType.Sidecar;
            }
            return ContentType.Other;
        }

        /// <summary>
        /// Doesn't use the embedded table. It returns "default" when there is no extension, and
        /// otherwise asks MimeTypeMap, passing the lower-cased extension as GetExtension returned
        /// it.
        /// </summary>
        public static string GetIconMapping(string fileName)
        {
            string iconType = "default";

            string ext = PathEx.GetExtension(fileName)?.ToLower();
            if (ext == null)
            {
                return iconType;
            }
            iconType = MimeTypeMap.GetIconType(ext);

            return iconType;
        }
    }
}
