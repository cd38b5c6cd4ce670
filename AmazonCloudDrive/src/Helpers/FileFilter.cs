using System;
using System.IO;
using System.Linq;
using Amazon.CloudDrive.Services.FileSystem.Model;

namespace Amazon.CloudDrive.Helpers
{
	/// <summary>
	/// Which files the backups and the sync folder leave alone: hidden files (unless the customer
	/// includes them), system junk (.DS_Store, ._ files, Icon\r, Thumbs.db, desktop.ini),
	/// temporary files (~$x, .tmp, .swp, partial downloads) and the inner files of a Photos
	/// library that are not originals (edits count only when allowEdits is set).
	/// </summary>
	public class FileFilter : IFileSystemFilter
	{
		private const string PhotosLibraryExtension = ".photoslibrary";

		/// <summary>
		/// Matched case-insensitively against the last name in the path. "Icon\r" ends in a
		/// carriage return.
		/// </summary>
		private static readonly string[] JunkFileNames = { ".DS_Store", ".localized", "Icon\r", "Thumbs.db", "desktop.ini", ".com.apple.timemachine.supported", ".DocumentRevisions-V100", ".Spotlight-V100", ".Trashes", ".fseventsd", ".TemporaryItems" };
		/// <summary>
		/// Compared with Path.GetExtension, which includes the dot.
		/// </summary>
		private static readonly string[] TemporaryExtensions = { ".tmp", ".temp", ".swp", ".swx", ".part", ".partial", ".crdownload", ".download" };
		private static readonly string[] PhotosOriginalsFolders = { "Masters", "Originals" };
		private static readonly string[] PhotosEditsFolders = { "Modified", "Previews" };

		private readonly Mutable<ICustomerSettings> _customerSettings;

		public FileFilter(Mutable<ICustomerSettings> customerSettings)
		{
			_customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
		}

		public bool IsIgnored(string path, bool allowEdits = false)
		{
			if (path == null) throw new ArgumentNullException(nameof(path));

			return IsIgnored(path, GetAttributes(path), allowEdits);
		}

		public bool IsIgnored(LocalFileSystemObject i, bool allowEdits = false)
		{
			if (i == null) throw new ArgumentNullException(nameof(i));

			return IsIgnored(i.Path, i.Attributes, allowEdits);
		}

		public bool IsIgnored(string path, FileAttributes attributes, bool allowEdits = false)
		{
			if (path == null) throw new ArgumentNullException(nameof(path));

			// Checked in this order and stops at the first match. Only the hidden check depends on
			// the customer's settings.
			return IsHidden(path, attributes)
				|| IsJunkFile(path)
				|| IsTemporaryFile(path)
				|| IsPhotosLibraryJunk(path, allowEdits);
		}

		public bool IsHidden(string path, bool ignoreCustomerSettings = false)
		{
			if (path == null) throw new ArgumentNullException(nameof(path));

			return IsHidden(path, GetAttributes(path), ignoreCustomerSettings);
		}

		public bool IsHidden(LocalFileSystemObject i, bool ignoreCustomerSettings = false)
		{
			if (i == null) throw new ArgumentNullException(nameof(i));

			// An object already marked hidden counts as hidden whatever the settings and
			// ignoreCustomerSettings say.
			return i.IsHidden || IsHidden(i.Path, i.Attributes, ignoreCustomerSettings);
		}

		/// <summary>
		/// A name starting with '.' or the hidden attribute; unless ignoreCustomerSettings, only
		/// when the customer excludes hidden files (the default before sign-in).
		/// </summary>
		public bool IsHidden(string path, FileAttributes attributes, bool ignoreCustomerSettings = false)
		{
			if (path == null) throw new ArgumentNullException(nameof(path));

			// No settings yet gives true, so hidden files are excluded.
			if (!ignoreCustomerSettings && !(_customerSettings()?.ExcludeHiddenFilesAndFolders ?? true))
			{
				return false;
			}

			// The trailing separator is trimmed so "a/.git/" gives ".git"; Path.GetFileName would
			// give "" for it.
			var name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));
			return name.StartsWith(".", StringComparison.Ordinal) || attributes.HasFlag(FileAttributes.Hidden);
		}

		public bool IsJunkFile(string path)
		{
			if (path == null) throw new ArgumentNullException(nameof(path));

			var name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));
			return name.StartsWith("._", StringComparison.Ordinal)
				|| JunkFileNames.Contains(name, StringComparer.OrdinalIgnoreCase);
		}

		public bool IsFolderEmpty(string path)
		{
			if (path == null) throw new ArgumentNullException(nameof(path));

			// A missing folder counts as empty. Hidden entries (ignoring the settings) and junk
			// entries do not count as content.
			return !Directory.Exists(path)
				|| !Directory.EnumerateFileSystemEntries(path).Any(entry => !IsHidden(entry, true) && !IsJunkFile(entry));
		}

		public bool IsTemporaryFile(string path)
		{
			if (path == null) throw new ArgumentNullException(nameof(path));

			// Nothing is trimmed here, so a path ending in a separator gives an empty name and is
			// never temporary.
			var name = Path.GetFileName(path);
			return name.StartsWith("~$", StringComparison.Ordinal)
				|| name.EndsWith("~", StringComparison.Ordinal)
				|| TemporaryExtensions.Contains(Path.GetExtension(name), StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Inside a Photos library only the originals are backed up, and the edits when allowEdits.
		/// </summary>
		public bool IsPhotosLibraryJunk(string path, bool allowEdits)
		{
			if (path == null) throw new ArgumentNullException(nameof(path));

			// A separator must follow the extension, so the library folder itself is not junk,
			// only what lies inside it.
			var index = path.IndexOf(PhotosLibraryExtension + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
			if (index < 0)
			{
				return false;
			}

			// With '/' as separator: ".../Lib.photoslibrary/Masters/a.jpg" gives "Masters" and is
			// kept, while ".../Lib.photoslibrary/database/x.db" gives "database" and is junk. A
			// file directly inside the library is its own top folder, so it is junk too.
			var inner = path.Substring(index + PhotosLibraryExtension.Length + 1);
			var topFolder = inner.Split(Path.DirectorySeparatorChar)[0];
			var kept = allowEdits ? PhotosOriginalsFolders.Concat(PhotosEditsFolders) : PhotosOriginalsFolders;
			return !kept.Contains(topFolder, StringComparer.OrdinalIgnoreCase);
		}

		private static FileAttributes GetAttributes(string path)
		{
			try
			{
				// A missing or unreadable path gives Normal, so only a leading dot can make it
				// hidden.
				return File.Exists(path) || Directory.Exists(path) ? File.GetAttributes(path) : FileAttributes.Normal;
			}
			catch (Exception)
			{
				return FileAttributes.Normal;
			}
		}
	}
}
