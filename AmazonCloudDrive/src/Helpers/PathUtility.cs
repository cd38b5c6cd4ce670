using System;
using System.Linq;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Paths relative to a root, with '/' separators and no leading separator, as the cloud keeps
    /// them.
    /// </summary>
    public class PathUtility : IPathUtility
    {
        /// <summary>
        /// With excludeLastSegmentFromRoot the root's own folder name starts the result
        /// ("/a/Photos", "/a/Photos/x.jpg" gives "Photos/x.jpg"); without, it does not ("x.jpg").
        /// A path outside the root comes back whole.
        /// </summary>
        public string MakeRelativePath(string rootPath, string path, bool excludeLastSegmentFromRoot = true)
        {
            if (rootPath == null) throw new ArgumentNullException(nameof(rootPath));
            if (path == null) throw new ArgumentNullException(nameof(path));

            var root = PathEx.NormalizePathWithoutTrailingSlash(rootPath);
            if (excludeLastSegmentFromRoot)
            {
                root = PathEx.GetParentPath(root) ?? string.Empty;
            }

            var normalized = PathEx.NormalizePathWithoutTrailingSlash(path);
            if (PathEx.IsSamePath(normalized, root))
            {
                return string.Empty;
            }

            var relative = PathEx.IsPathChildOf(normalized, root) || root.Length == 0 || root == PathEx.DirectorySeparatorString
                ? normalized.Substring(root.TrimEnd(PathEx.PathSeparatorChars).Length)
                : normalized;
            return relative.Replace('\\', '/').TrimStart('/');
        }

        /// <summary>
        /// A path in a Photos library, relative to rootPath. Its segments are the cloud folders'
        /// names, so they keep their spaces as every other backed-up folder's do.
        /// </summary>
        public string MakeRelativePathForPhotoLibrary(string rootPath, string libraryPath, string path)
        {
            if (libraryPath == null) throw new ArgumentNullException(nameof(libraryPath));

            return MakeRelativePath(rootPath, path, true);
        }
    }
}
