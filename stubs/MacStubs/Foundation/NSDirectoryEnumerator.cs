// Stands in for Xamarin.Mac Foundation.NSDirectoryEnumerator, Foundation (macOS base framework): walks the folder with System.IO, depth first.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Foundation
{
    public class NSDirectoryEnumerator : NSEnumerator
    {
        internal NSDirectoryEnumerator(string path, NSDirectoryEnumerationOptions options, NSEnumerateErrorHandler handler) : base(Walk(path, path, options, handler)) { }
        internal bool AsUrls { get; set; }
        static IEnumerable<NSObject> Walk(string root, string path, NSDirectoryEnumerationOptions options, NSEnumerateErrorHandler handler)
        {
            string[] entries;
            // The handler's return value is ignored and only this folder is skipped; Cocoa stops
            // the whole walk when the handler returns false.
            try { entries = Directory.GetFileSystemEntries(path).OrderBy(e => e, StringComparer.Ordinal).ToArray(); }
            catch (Exception e) { handler?.Invoke(NSUrl.FromFilename(path), new NSError(NSError.NSCocoaErrorDomain, (nint)(long)NSCocoaError.FileReadNoPermission, new NSDictionary("NSLocalizedDescription", e.Message))); yield break; }
            foreach (var entry in entries)
            {
                var name = System.IO.Path.GetFileName(entry);
                if (options.HasFlag(NSDirectoryEnumerationOptions.SkipsHiddenFiles) && name.StartsWith(".")) continue;
                yield return handler != null || root == null ? NSUrl.FromFilename(entry) : new NSString(System.IO.Path.GetRelativePath(root, entry));
                if (!options.HasFlag(NSDirectoryEnumerationOptions.SkipsSubdirectoryDescendants) && Directory.Exists(entry) && new DirectoryInfo(entry).LinkTarget == null)
                    foreach (var child in Walk(root, entry, options, handler)) yield return child;
            }
        }
    }
}
