using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Amazon.CloudDrive.Helpers
{
	/// <summary>
	/// Path helpers of the file-system code. Paths compare without regard to case, as on the
	/// Mac's default file system, and without regard to a trailing separator.
	/// </summary>
	public static class PathEx
	{
		public static readonly string DirectorySeparatorString = Path.DirectorySeparatorChar.ToString();

		public static readonly char[] PathSeparatorChars = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

		public static string NormalizePathWithoutTrailingSlash(this string path)
		{
			if (string.IsNullOrEmpty(path)) return path;

			var trimmed = path.TrimEnd(PathSeparatorChars);
			return trimmed.Length == 0 ? DirectorySeparatorString : trimmed;
		}

		public static string NormalizePathWithTrailingSlash(this string path)
		{
			if (string.IsNullOrEmpty(path)) return path;

			return path.TrimEnd(PathSeparatorChars) + DirectorySeparatorString;
		}

		public static string GetFileName(this string path)
		{
			return path == null ? null : Path.GetFileName(NormalizePathWithoutTrailingSlash(path));
		}

		public static string GetExtension(this string path)
		{
			return path == null ? null : Path.GetExtension(path);
		}

		public static string GetParentPath(this string path)
		{
			return path == null ? null : Path.GetDirectoryName(NormalizePathWithoutTrailingSlash(path));
		}

		/// <summary>
		/// GetParentPath for paths of any length (no limit applies here).
		/// </summary>
		public static string GetParentPathLong(this string path)
		{
			return GetParentPath(path);
		}

		public static bool IsSamePath(this string first, string second)
		{
			if (first == null || second == null) return first == second;

			return string.Equals(NormalizePathWithoutTrailingSlash(first), NormalizePathWithoutTrailingSlash(second), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// True when child lies below parent; a path is not its own child.
		/// </summary>
		public static bool IsPathChildOf(this string child, string parent)
		{
			if (child == null || parent == null) return false;

			return NormalizePathWithoutTrailingSlash(child).StartsWith(NormalizePathWithTrailingSlash(parent), StringComparison.OrdinalIgnoreCase)
				&& !IsSamePath(child, parent);
		}

		/// <summary>
		/// True when the folders are the same, or one holds the other.
		/// </summary>
		public static bool IsOverlappingFolder(this string first, string second)
		{
			return IsSamePath(first, second) || IsPathChildOf(first, second) || IsPathChildOf(second, first);
		}

		/// <summary>
		/// The name a cloud node gets on disk: a '/' cannot stand in a file name, and shows as ':'
		/// (as the Finder does).
		/// </summary>
		public static string GetLocalName(this string cloudName)
		{
			return cloudName?.Replace('/', ':');
		}

		/// <summary>
		/// The segments joined into one path by the directory separator.
		/// </summary>
		public static string JoinPathSegmentsBySeparator(this System.Collections.Generic.IEnumerable<string> segments)
		{
			return string.Join(DirectorySeparatorString, segments);
		}

		/// <summary>
		/// The name the node gets on disk.
		/// </summary>
		public static string GetLocalName(this Amazon.CloudDrive.Services.CloudDrive.Model.Node node)
		{
			return node?.Name.GetLocalName();
		}

		/// <summary>
		/// The name as the cloud keeps it: composed Unicode (the Mac file system hands out
		/// decomposed names), with the Finder's ':' back to '/'.
		/// </summary>
		public static string GetCloudName(this string name)
		{
			return name?.Normalize(NormalizationForm.FormC).Replace(':', '/');
		}

		/// <summary>
		/// A path fit for logs: the folder names hidden, the depth and the extension kept, e.g.
		/// "/Users/ann/Pictures/cat.jpg" gives "/*/*/*/*.jpg".
		/// </summary>
		public static string ObfuscatePath(this string path)
		{
			if (string.IsNullOrEmpty(path)) return path;

			var segments = path.Split(PathSeparatorChars, StringSplitOptions.RemoveEmptyEntries);
			return string.Concat(segments.Select(_ => DirectorySeparatorString + "*")) + Path.GetExtension(path);
		}

		public static string GetOrCreateTempDirectory()
		{
			var directory = Path.Combine(Path.GetTempPath(), "AmazonCloudDrive");
			Directory.CreateDirectory(directory);
			return directory;
		}

		public static string GetTempFilePath()
		{
			return Path.Combine(GetOrCreateTempDirectory(), Guid.NewGuid().ToString("N") + ".tmp");
		}
	}
}
