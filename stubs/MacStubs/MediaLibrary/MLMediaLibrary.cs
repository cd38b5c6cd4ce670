// Stands in for Xamarin.Mac MediaLibrary.MLMediaLibrary, MediaLibrary (macOS Photos library): the Photos source is the system library where Photos keeps it (~/Pictures/Photos Library.photoslibrary), read from its originals (Masters) folders on disk.
using System;
using System.IO;
using System.Linq;
using Foundation;
using MobileCoreServices;

namespace MediaLibrary
{
    public class MLMediaLibrary : NSObject
    {
        public static readonly NSString MediaLoadSourceTypesKey = new NSString("MLMediaLoadSourceTypesKey");
        public static readonly NSString MediaLoadIncludeSourcesKey = new NSString("MLMediaLoadIncludeSourcesKey");
        public MLMediaLibrary(NSDictionary options) { Options = options; }
        internal NSDictionary Options { get; }

        /// <summary>The Photos source when the options include it and the system library is there; else none.</summary>
        public virtual NSDictionary<NSString, MLMediaSource> MediaSources
        {
            // Each read rescans the library on disk and answers at once. MediaLibrary loads
            // sources asynchronously, so its first read can give null, and observers are told when
            // loading ends.
            get
            {
                var sources = new NSDictionary<NSString, MLMediaSource>();
                var library = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Pictures", "Photos Library.photoslibrary");
                if (!(Options?[MediaLoadIncludeSourcesKey] is NSArray included) || !included.Any(s => s.ToString() == MLMediaSource.MediaSourcePhotosIdentifier.ToString()) || !Directory.Exists(library))
                {
                    return sources;
                }

                var types = (MLMediaType)((Options[MediaLoadSourceTypesKey] as NSNumber)?.Int64Value ?? (long)(MLMediaType.Image | MLMediaType.Movie));
                var objects = Directory.GetDirectories(library)
                    .Where(d => Path.GetFileName(d).Equals("originals", StringComparison.OrdinalIgnoreCase) || Path.GetFileName(d).Equals("Masters", StringComparison.OrdinalIgnoreCase))
                    .SelectMany(d => Directory.GetFiles(d, "*", SearchOption.AllDirectories))
                    .Select(f => (File: f, Uti: UTType.CreatePreferredIdentifier(UTType.TagClassFilenameExtension, Path.GetExtension(f).TrimStart('.').ToLowerInvariant(), null)))
                    .Select(f => (f.File, Type: UTType.ConformsTo(f.Uti, UTType.Image) ? MLMediaType.Image : UTType.ConformsTo(f.Uti, UTType.Movie) ? MLMediaType.Movie : MLMediaType.Audio))
                    .Where(f => f.Type != MLMediaType.Audio && types.HasFlag(f.Type))
                    .Select(f => (f.File, f.Type, Url: NSUrl.FromFilename(f.File)))
                    // Never edited here: the original is the file itself.
                    .Select(f => new MLMediaObject { Identifier = Path.GetFileNameWithoutExtension(f.File), Name = Path.GetFileName(f.File), Url = f.Url, OriginalUrl = f.Url, MediaType = f.Type, FileSize = (nuint)new FileInfo(f.File).Length })
                    .ToArray();
                var source = new MLMediaSource { MediaType = types, RootMediaGroup = new MLMediaGroup { Name = "Photos", Identifier = "allPhotosAlbum", MediaObjects = objects } };
                source.Attributes[new NSString("libraryURL")] = NSUrl.FromFilename(library);
                sources[MLMediaSource.MediaSourcePhotosIdentifier] = source;
                return sources;
            }
        }
    }
}
