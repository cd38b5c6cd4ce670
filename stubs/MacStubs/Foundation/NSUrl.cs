// Stands in for Xamarin.Mac Foundation.NSUrl, Foundation (macOS base framework): wraps System.Uri; resource values come from this machine's file system.
using System;
using System.IO;

namespace Foundation
{
    public class NSUrl : NSObject
    {
        public static readonly NSString ContentModificationDateKey = new NSString("NSURLContentModificationDateKey");
        public static readonly NSString CreationDateKey = new NSString("NSURLCreationDateKey");
        public static readonly NSString FileSizeKey = new NSString("NSURLFileSizeKey");
        public static readonly NSString IsDirectoryKey = new NSString("NSURLIsDirectoryKey");
        public static readonly NSString IsExcludedFromBackupKey = new NSString("NSURLIsExcludedFromBackupKey");
        public static readonly NSString IsHiddenKey = new NSString("NSURLIsHiddenKey");
        public static readonly NSString IsPackageKey = new NSString("NSURLIsPackageKey");
        public static readonly NSString IsReadableKey = new NSString("NSURLIsReadableKey");
        public static readonly NSString IsRegularFileKey = new NSString("NSURLIsRegularFileKey");
        public static readonly NSString IsSymbolicLinkKey = new NSString("NSURLIsSymbolicLinkKey");
        public static readonly NSString IsWritableKey = new NSString("NSURLIsWritableKey");
        public static readonly NSString TypeIdentifierKey = new NSString("NSURLTypeIdentifierKey");
        public static readonly NSString VolumeURLKey = new NSString("NSURLVolumeURLKey");
        readonly Uri _uri;
        public NSUrl(string urlString) { _uri = new Uri(urlString, UriKind.RelativeOrAbsolute); }
        public NSUrl(string path, bool isDir) { _uri = new Uri(System.IO.Path.GetFullPath(path) + (isDir && !path.EndsWith("/") ? "/" : "")); }
        NSUrl(Uri uri) { _uri = uri; }
        public static NSUrl FromFilename(string path) => path == null ? null : new NSUrl(path, Directory.Exists(path));
        /// <summary>
        /// Only absolute strings give a URL here; Foundation also accepts a relative string such as
        /// a bare path segment, which gives null in this stub.
        /// </summary>
        public static NSUrl FromString(string urlString) => Uri.TryCreate(urlString, UriKind.Absolute, out var uri) ? new NSUrl(uri) : null;
        public string AbsoluteString => _uri.IsAbsoluteUri ? _uri.AbsoluteUri : _uri.OriginalString;
        public string Path => _uri.IsAbsoluteUri ? (_uri.IsFile ? _uri.LocalPath.TrimEnd('/') is var p && p.Length > 0 ? p : "/" : Uri.UnescapeDataString(_uri.AbsolutePath)) : _uri.OriginalString;
        public string RelativePath => Path;
        public string Scheme => _uri.IsAbsoluteUri ? _uri.Scheme : null;
        public string Host => _uri.IsAbsoluteUri ? _uri.Host : null;
        public string Query => _uri.IsAbsoluteUri && _uri.Query.Length > 0 ? _uri.Query.Substring(1) : null;
        public string Fragment => _uri.IsAbsoluteUri && _uri.Fragment.Length > 0 ? _uri.Fragment.Substring(1) : null;
        public bool IsFileUrl => _uri.IsAbsoluteUri && _uri.IsFile;
        public string PathExtension => System.IO.Path.GetExtension(Path ?? "").TrimStart('.');
        public string LastPathComponent => System.IO.Path.GetFileName(Path?.TrimEnd('/') ?? "");
        public NSUrl Append(string component, bool isDirectory) => IsFileUrl ? new NSUrl(System.IO.Path.Combine(Path, component), isDirectory) : new NSUrl(new Uri(_uri, component));
        /// <summary>
        /// This always returns true with no error, and for a missing file the value is null,
        /// whereas Foundation returns false with an error.
        /// </summary>
        public bool TryGetResource(NSString key, out NSObject value, out NSError error) { error = null; value = ResourceValue(key); return true; }
        public bool TryGetResource(NSString key, out NSObject value) => TryGetResource(key, out value, out _);
        /// <summary>
        /// Both overloads store nothing yet report success; Foundation writes the value to the file
        /// system.
        /// </summary>
        public bool SetResource(NSString key, NSObject value, out NSError error) { error = null; return true; }
        public bool SetResource(NSString key, NSObject value) => true;
        public NSDictionary GetResourceValues(NSString[] keys, out NSError error) { error = null; var d = new NSMutableDictionary(); foreach (var k in keys) { var v = ResourceValue(k); if (v != null) d[k] = v; } return d; }
        internal NSObject ResourceValue(NSString key)
        {
            var path = Path;
            var info = Directory.Exists(path) ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path);
            if (!info.Exists) return null;
            var k = key.ToString();
            if (k == IsDirectoryKey) return NSNumber.FromBoolean(info is DirectoryInfo);
            if (k == IsRegularFileKey) return NSNumber.FromBoolean(info is FileInfo && info.LinkTarget == null);
            if (k == IsSymbolicLinkKey) return NSNumber.FromBoolean(info.LinkTarget != null);
            // Hidden means only that the name starts with a dot; Foundation also reads the file's
            // hidden flag.
            if (k == IsHiddenKey) return NSNumber.FromBoolean(info.Name.StartsWith("."));
            if (k == IsPackageKey) return NSNumber.FromBoolean(info is DirectoryInfo && info.Extension is ".app" or ".photoslibrary" or ".bundle");
            if (k == IsReadableKey) return NSNumber.FromBoolean((info.UnixFileMode & UnixFileMode.UserRead) != 0);
            if (k == IsWritableKey) return NSNumber.FromBoolean((info.UnixFileMode & UnixFileMode.UserWrite) != 0);
            if (k == IsExcludedFromBackupKey) return NSNumber.FromBoolean(false);
            if (k == FileSizeKey) return info is FileInfo file ? NSNumber.FromInt64(file.Length) : null;
            if (k == ContentModificationDateKey) return (NSDate)info.LastWriteTimeUtc;
            if (k == CreationDateKey) return (NSDate)info.CreationTimeUtc;
            if (k == TypeIdentifierKey) return new NSString(info is DirectoryInfo ? (info.Extension == ".photoslibrary" ? "com.apple.photos.library" : "public.folder") : MobileCoreServices.UTType.CreatePreferredIdentifier(MobileCoreServices.UTType.TagClassFilenameExtension, info.Extension.TrimStart('.'), null));
            // Every path gives the root folder as its volume, whereas Foundation gives the volume
            // the item is on.
            if (k == VolumeURLKey) return FromFilename("/");
            return null;
        }
        public static implicit operator Uri(NSUrl url) => url?._uri;
        public static implicit operator NSUrl(Uri uri) => uri == null ? null : new NSUrl(uri);
        public override bool Equals(NSObject obj) => obj is NSUrl other && other.AbsoluteString == AbsoluteString;
        public override int GetHashCode() => AbsoluteString.GetHashCode();
        public override string ToString() => AbsoluteString;
    }
}
