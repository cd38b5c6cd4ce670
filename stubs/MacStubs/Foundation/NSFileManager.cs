// Stands in for Xamarin.Mac Foundation.NSFileManager, Foundation (macOS base framework): answers from this machine's file system.
using System;
using System.IO;

namespace Foundation
{
    public class NSFileManager : NSObject
    {
        public static NSFileManager DefaultManager { get; } = new NSFileManager();
        public bool FileExists(string path) => File.Exists(path) || Directory.Exists(path);
        public bool FileExists(string path, ref bool isDirectory) { isDirectory = Directory.Exists(path); return isDirectory || File.Exists(path); }
        public bool IsReadableFile(string path) { try { using (File.OpenRead(path)) return true; } catch (Exception) { return Directory.Exists(path); } }
        public bool IsWritableFile(string path) => FileExists(path) && (File.GetUnixFileMode(path) & UnixFileMode.UserWrite) != 0;
        public string DisplayName(string path) => System.IO.Path.GetFileName(path.TrimEnd('/'));
        /// <summary>
        /// Always creates missing parent folders and ignores the attributes, whereas Cocoa fails
        /// when createIntermediates is false and a parent is missing.
        /// </summary>
        public bool CreateDirectory(string path, bool createIntermediates, NSFileAttributes attributes) { Directory.CreateDirectory(path); return true; }
        public bool CreateDirectory(string path, bool createIntermediates, NSFileAttributes attributes, out NSError error) { error = null; try { Directory.CreateDirectory(path); return true; } catch (Exception e) { error = new NSError(NSError.NSCocoaErrorDomain, (nint)(long)NSCocoaError.FileWriteNoPermission, new NSDictionary("NSLocalizedDescription", e.Message)); return false; } }
        public bool Remove(string path, out NSError error)
        {
            error = null;
            try
            {
                if (Directory.Exists(path)) Directory.Delete(path, true);
                else if (File.Exists(path)) File.Delete(path);
                else { error = new NSError(NSError.NSCocoaErrorDomain, (nint)(long)NSCocoaError.FileNoSuchFile); return false; }
                return true;
            }
            catch (Exception e) { error = new NSError(NSError.NSCocoaErrorDomain, (nint)(long)NSCocoaError.FileWriteNoPermission, new NSDictionary("NSLocalizedDescription", e.Message)); return false; }
        }
        public bool Remove(NSUrl url, out NSError error) => Remove(url.Path, out error);
        public NSFileAttributes GetAttributes(string path) => GetAttributes(path, out _);
        public NSFileAttributes GetAttributes(string path, out NSError error)
        {
            error = null;
            var info = Directory.Exists(path) ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path);
            if (!info.Exists) { error = new NSError(NSError.NSCocoaErrorDomain, (nint)(long)NSCocoaError.FileReadNoSuchFile); return null; }
            // Directories get a fixed size of 4096, and a symbolic link to a folder reports
            // Directory, whereas Cocoa reports the link itself.
            return new NSFileAttributes
            {
                Size = info is FileInfo f ? (ulong)f.Length : 4096,
                ModificationDate = (NSDate)info.LastWriteTimeUtc,
                CreationDate = (NSDate)info.CreationTimeUtc,
                Type = info is DirectoryInfo ? NSFileType.Directory : info.LinkTarget != null ? NSFileType.SymbolicLink : NSFileType.Regular,
                PosixPermissions = (nuint)(int)info.UnixFileMode,
                // The file's device and inode, as macOS gives them.
                SystemNumber = (ulong)new Mono.Unix.UnixFileInfo(path).Device,
                SystemFileNumber = (ulong)new Mono.Unix.UnixFileInfo(path).Inode,
            };
        }
        /// <summary>
        /// Always makes and returns the folder; Cocoa returns null for a group the app's
        /// entitlements do not list.
        /// </summary>
        public NSUrl GetContainerUrl(string securityApplicationGroupIdentifier) { var path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Group Containers", securityApplicationGroupIdentifier); Directory.CreateDirectory(path); return NSUrl.FromFilename(path); }
        public NSDirectoryEnumerator GetEnumerator(string path) => new NSDirectoryEnumerator(path, NSDirectoryEnumerationOptions.None, null);
        public NSDirectoryEnumerator GetEnumerator(NSUrl url, NSString[] keys, NSDirectoryEnumerationOptions options, NSEnumerateErrorHandler handler) => new NSDirectoryEnumerator(url.Path, options, handler) { AsUrls = true };
        public string CurrentDirectory => Environment.CurrentDirectory;
        public bool Move(string srcPath, string dstPath, out NSError error)
        {
            error = null;
            try { if (Directory.Exists(srcPath)) Directory.Move(srcPath, dstPath); else File.Move(srcPath, dstPath); return true; }
            catch (Exception e) { error = new NSError(NSError.NSCocoaErrorDomain, (nint)(long)(e is FileNotFoundException || e is DirectoryNotFoundException ? NSCocoaError.FileNoSuchFile : NSCocoaError.FileWriteNoPermission), new NSDictionary("NSLocalizedDescription", e.Message)); return false; }
        }
        /// <summary>
        /// Copies single files only: a folder fails and is reported as a write permission error,
        /// whereas Cocoa copies the whole tree.
        /// </summary>
        public bool Copy(string srcPath, string dstPath, out NSError error) { error = null; try { File.Copy(srcPath, dstPath); return true; } catch (Exception e) { error = new NSError(NSError.NSCocoaErrorDomain, (nint)(long)NSCocoaError.FileWriteNoPermission, new NSDictionary("NSLocalizedDescription", e.Message)); return false; } }
        public bool IsDeletableFile(string path) => FileExists(path) && IsWritableFile(System.IO.Path.GetDirectoryName(path.TrimEnd('/')) ?? "/");
        /// <summary>Moves the item into ~/.local/share/Trash/files, as the desktop trash does here.</summary>
        public bool TrashItem(NSUrl url, out NSUrl resultingItemUrl, out NSError error)
        {
            resultingItemUrl = null;
            var trash = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "Trash", "files");
            Directory.CreateDirectory(trash);
            var target = System.IO.Path.Combine(trash, url.LastPathComponent);
            for (var i = 2; FileExists(target); i++) target = System.IO.Path.Combine(trash, System.IO.Path.GetFileNameWithoutExtension(url.LastPathComponent) + " " + i + System.IO.Path.GetExtension(url.LastPathComponent));
            if (!Move(url.Path, target, out error)) return false;
            resultingItemUrl = NSUrl.FromFilename(target);
            return true;
        }
    }
}
