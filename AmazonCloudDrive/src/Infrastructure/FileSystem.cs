/*
 * Implements the app's local file-system service on macOS. Most queries go through NSFileManager
 * and NSUrl resource keys, with a few calls to System.IO, the POSIX chflags call and the diskutil
 * tool. Directory walks share one private enumerator factory, and each visited NSUrl is turned
 * into a LocalFileSystemObject or filtered by its directory flag. Drive queries match a path
 * against the mounted drives and parse the text that diskutil prints, using regexes compiled once
 * in the constructor. Apart from those regexes, the settings reference and the restricted-path
 * list, the class keeps no state between calls, and most operations throw an
 * AmazonNSErrorException when the native call reports an NSError.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using NullGuard;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Serilog;

namespace Amazon.CloudDrive.Infrastructure
{
	/// <summary>
	/// Each public member checks its string arguments with ThrowIfNull before doing any work, so a
	/// null path fails fast even where the parameter is marked AllowNull.
	/// </summary>
	public class FileSystem : IFileSystem
	{
		/// <summary>
		/// Binds the POSIX chflags call from the system library, with the path marshalled as a C
		/// string. By the POSIX convention it returns 0 on success, and HidePath relies on that.
		/// </summary>
		[DllImport("/usr/lib/libSystem.dylib", EntryPoint = "chflags")]
		public static extern int chflags([MarshalAs(UnmanagedType.LPStr)] string path, uint flags);

		/// <summary>
		/// Tool launched by GetDriveDetails as "diskutil info &lt;mount&gt;"; its standard output
		/// is the text the regexes below parse.
		/// </summary>
		private const string DiskUtilCommand = "/usr/sbin/diskutil";
		/// <summary>
		/// Prefix GetPathRoot uses to spot paths on mounted volumes that no longer exist, so their
		/// root can still be worked out from the text alone.
		/// </summary>
		private const string VolumesPath = "/Volumes";

		/// <summary>
		/// Matches the "Mount Point: /" line of diskutil output, which marks the volume mounted at
		/// the file-system root.
		/// </summary>
		private readonly Regex _systemDriveRegex;
		private readonly Regex _externalRegex;
		private readonly Regex _removableRegex;
		private readonly Regex _protocolRegex;
		/// <summary>
		/// Captures the rest of the "Volume Name:" line; since . does not match a newline, group 1
		/// stops at the end of that line.
		/// </summary>
		private readonly Regex _volumeNameRegex;
		/// <summary>
		/// Group 1 is the "/Volumes/&lt;name&gt;/" prefix and group 2 the remainder. For example
		/// "/Volumes/Backup/docs/a.txt" gives "/Volumes/Backup/" and "docs/a.txt".
		/// </summary>
		private readonly Regex _volumePathRegex;
		private readonly Regex _volumeUUIDRegex;
		private readonly Regex _partitionUUIDRegex;
		private readonly Regex _readOnlyRegex;

		private readonly IAppSettings _appSettings;
		/// <summary>
		/// Passed as the whole flags word to chflags in HidePath.
		/// </summary>
		private const uint chHiddenFlag = 0x8000;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="appSettings"></param>
		public FileSystem(IAppSettings appSettings)
		{
			// All the diskutil patterns are compiled once here and reused on every GetDriveDetails
			// call, rather than being rebuilt for each query.
			_systemDriveRegex = new Regex(@"\s*Mount Point:\s*/$", RegexOptions.Compiled);
			_externalRegex = new Regex(@"\s*Device Location:\s+External", RegexOptions.Compiled);
			_removableRegex = new Regex(@"\s*Removable Media:\s+Removable", RegexOptions.Compiled);
			_protocolRegex = new Regex(@"\s*Protocol:\s*(.*)", RegexOptions.Compiled);
			_volumeNameRegex = new Regex(@"\s*Volume Name:\s*(.*)", RegexOptions.Compiled);
			_volumePathRegex = new Regex(@"(/Volumes/[^/]+/)(.*)", RegexOptions.Compiled);
			_volumeUUIDRegex = new Regex(@"\s*Volume UUID:\s*(.*)", RegexOptions.Compiled);
			_partitionUUIDRegex = new Regex(@"\s*Partition UUID:\s*(.*)", RegexOptions.Compiled);
			_readOnlyRegex = new Regex(@"\s*Read-Only Volume:\s+Yes", RegexOptions.Compiled);

			_appSettings = appSettings.ThrowIfNull(nameof(appSettings));

			// Built once at construction from the user's standard folders, so it reflects the
			// folder locations at that moment; the list is exposed read-only.
			RestrictedUserPaths = new List<string>
			{
				FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.DesktopDirectory),
				FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.DocumentDirectory),
				FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.DownloadsDirectory),
				FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.MusicDirectory),
				FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.PicturesDirectory),
				FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.MoviesDirectory),
				FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.LibraryDirectory),
				FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.ApplicationDirectory),
				FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.LibraryDirectory),
				FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.SharedPublicDirectory)
			};
		}

		/// <inheritdoc />
		public IReadOnlyCollection<string> RestrictedUserPaths { get; }

		/// <inheritdoc />
		public string UserPath => FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.UserDirectory);

		/// <inheritdoc />
		public string DesktopPath => FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.DesktopDirectory);

		/// <inheritdoc />
		public bool HasIOError([AllowNull] string path, out TransferError error)
		{
			// Validation runs before the length check, so a null path throws instead of reporting
			// an error.
			path.ThrowIfNull(nameof(path));

			error = TransferError.None;
			if (IsPathTooLong(path))
			{
				error = TransferError.PathTooLong;
				return true;
			}

			// Opening and immediately closing the file is the probe: if the open succeeds, the
			// file is readable now. The share flags let files that other processes hold open for
			// writing or deleting still pass.
			try
			{
				using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
				{
				}

				return false;
			}
			catch (IOException ex)
			{
				// Only IOException is mapped to a TransferError. Any other failure, such as an
				// UnauthorizedAccessException, falls to the next catch and counts as no IO error.
				error = ex.ToTransferError();
				return true;
			}
			catch (Exception)
			{
				// ignore errors other than IOException
				return false;
			}
		}

		/// <summary>
		/// Open the file for read
		/// </summary>
		public Stream OpenRead([AllowNull] string path)
		{
			path.ThrowIfNull(nameof(path));

			// Shares ReadWrite and Delete so other processes may keep writing to or deleting the
			// file while it is being read. The buffer size comes from the upload setting, and the
			// options hint at one forward, asynchronous pass.
			return new FileStream(path, FileMode.Open, FileAccess.Read,
					FileShare.ReadWrite | FileShare.Delete, _appSettings.FileStreamUploadBuffer, FileOptions.SequentialScan | FileOptions.Asynchronous)
				?? throw new InvalidOperationException(
					"[NullGuard] Return value of method 'System.IO.Stream Amazon.CloudDrive.Infrastructure.FileSystem::OpenRead(System.String)' is null.");
		}

		/// <summary>
		/// Open the file for upload
		/// </summary>
		public Stream UploadStream([AllowNull] string path)
		{
			path.ThrowIfNull(nameof(path));

			// Opened exactly like OpenRead, with the same sharing, buffer setting and options.
			return new FileStream(path, FileMode.Open, FileAccess.Read,
					FileShare.ReadWrite | FileShare.Delete, _appSettings.FileStreamUploadBuffer, FileOptions.SequentialScan | FileOptions.Asynchronous)
				?? throw new InvalidOperationException(
					"[NullGuard] Return value of method 'System.IO.Stream Amazon.CloudDrive.Infrastructure.FileSystem::UploadStream(System.String)' is null.");
		}

		/// <summary>
		/// Open the file for download
		/// </summary>
		public Stream DownloadStream([AllowNull] string path, long? length = null)
		{
			path.ThrowIfNull(nameof(path));

			// OpenOrCreate with FileShare.None gives the writer exclusive access, and an existing
			// file is reused instead of being truncated on open.
			var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write,
				FileShare.None, _appSettings.FileStreamDownloadBuffer, FileOptions.SequentialScan | FileOptions.Asynchronous);

			// When a length is given, the file is resized to it up front; for example, 1048576
			// turns an existing 2 MB file into 1 MB. When it is null, an existing file keeps its
			// old length, including any bytes past what gets written.
			if (length != null)
				stream.SetLength(length.Value);

			return stream
				?? throw new InvalidOperationException(
					"[NullGuard] Return value of method 'System.IO.Stream Amazon.CloudDrive.Infrastructure.FileSystem::DownloadStream(System.String,System.Nullable`1<System.Int64>)' is null.");
		}

		/// <inheritdoc />
		public int Count([AllowNull] string path, SearchOption option = SearchOption.AllDirectories, bool files = true, bool folders = true, bool excludeHidden = true)
		{
			path.ThrowIfNull(nameof(path));

			// The directory flag only needs to be fetched when exactly one kind is wanted or when
			// neither is. With both files and folders set, every URL is counted without reading
			// any resource.
			var includeOnlyFilesOrFoldersCount = !(files && folders);
			var keys = includeOnlyFilesOrFoldersCount ? new[] { NSUrl.IsDirectoryKey } : new NSString[] { };

			var count = 0;
			using (var enumerator = GetEnumerator(path, keys, option, excludeHidden))
			{
				while (true)
				{
					var rawObject = enumerator.NextObject();
					if (rawObject == null)
						break;
					var value = rawObject as NSUrl;
					if (value == null)
						continue;

					if (includeOnlyFilesOrFoldersCount)
					{
						bool? dir = null;

						// An item whose directory flag cannot be read, or is not an NSNumber,
						// leaves dir null and is not counted.
						if (value.TryGetResource(NSUrl.IsDirectoryKey, out var isDirectory))
						{
							var directory = NSNumber.FromBoolean(true);

							if (isDirectory is NSNumber directoryNumber)
							{
								dir = directoryNumber == directory;
							}
						}

						if (dir == null)
							continue;

						// With files=true and folders=false, folders are skipped and files are
						// counted; with the flags reversed, the opposite happens. With both false,
						// neither check skips, so every item with a readable flag is counted.
						if (files && dir.Value) // want files only - ignore directories
							continue;
						if (folders && !dir.Value) // want folders only - ignore files
							continue;
					}
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// Shared walker for Count, EnumerateItems and GetDirectories. The keys are pre-fetched for
		/// each URL so that TryGetResource calls on the results can be answered, and the caller
		/// owns and disposes the returned enumerator.
		/// </summary>
		private NSDirectoryEnumerator GetEnumerator([AllowNull] string path, NSString[] keys, SearchOption option = SearchOption.AllDirectories, bool excludeHidden = true)
		{
			// AllDirectories walks the whole tree; any other option stops at the immediate
			// children.
			var options = option == SearchOption.AllDirectories
				? NSDirectoryEnumerationOptions.None
				: NSDirectoryEnumerationOptions.SkipsSubdirectoryDescendants;
			const NSDirectoryEnumerationOptions hidden = NSDirectoryEnumerationOptions.SkipsHiddenFiles;
			if (excludeHidden)
				options |= hidden;

			// The Assume check fails early if the path cannot be turned into a file URL, before
			// the native enumerator is created.
			var pathUrl = NSUrl.FromFilename(path);
			Assume.IsNotNull(pathUrl, nameof(pathUrl),
					$"Path {path} could not be converted into an NSUrl");

			var enumerator = NSFileManager.DefaultManager.GetEnumerator(
				pathUrl,
				keys,
				options,
				(url, error) =>
				{
					// Called when an error occurs, return true to continue enumeration, false to abort
					if (error != null)
					{
						// The folder asked for itself is raised, so callers can tell a missing or
						// unreadable folder from an empty one and ask for access.
						if (url?.Path == pathUrl.Path)
							throw new AmazonNSErrorException(error);

						// Errors for items below the root are only logged through the app logger,
						// so a walk over a tree with unreadable subfolders still returns every
						// item it could read.
						App.Logger.Error("failed to enumerate '{url}' because of {error}", url?.Path, error);
					}

					// Returning true skips an item below it that cannot be read and carries on with
					// the walk, after logging the error.
					return true;
				});
			return enumerator;
		}

		/// <summary>
		/// Builds a LocalFileSystemObject from the resource values of one URL. Each key is read
		/// only if it is present and of the expected type, so missing values leave the object's
		/// defaults in place. The true NSNumber named directory serves as the "true" value for
		/// every boolean key, not only the directory key.
		/// </summary>
		private LocalFileSystemObject GetFileSystemObject(NSUrl pathUrl)
		{
			var directory = NSNumber.FromBoolean(true);

			var lfso = new LocalFileSystemObject() { Path = pathUrl.Path };

			FileAttributes fileSystemFileAttributeFlags =
				FileAttributes.None;

			// TargetType is set only when the directory flag can be read; otherwise it keeps the
			// object's default.
			if (pathUrl.TryGetResource(NSUrl.IsDirectoryKey, out var isDirectory))
			{
				if (isDirectory is NSNumber number)
				{
					lfso.TargetType = Services.TargetType.File;
					if (number == directory)
					{
						lfso.TargetType = Services.TargetType.Folder;
						fileSystemFileAttributeFlags |= FileAttributes.Directory;
					}
				}
			}

			if (pathUrl.TryGetResource(NSUrl.IsHiddenKey, out var isHidden))
			{
				if (isHidden is NSNumber hiddenNumber)
				{
					lfso.IsHidden = false;
					if (hiddenNumber == directory)
					{
						lfso.IsHidden = true;
						fileSystemFileAttributeFlags |= FileAttributes.Hidden;
					}
				}
			}

			if (pathUrl.TryGetResource(NSUrl.IsExcludedFromBackupKey, out var excludedFromBackup))
			{
				if (excludedFromBackup is NSNumber excludedFromBackupNumber)
				{
					lfso.IsTemporary = false;
					if (excludedFromBackupNumber == directory)
					{
						lfso.IsTemporary = true;
						fileSystemFileAttributeFlags |= FileAttributes.Temporary;
					}
				}
			}

			// Symbolic links are marked with the ReparsePoint attribute.
			if (pathUrl.TryGetResource(NSUrl.IsSymbolicLinkKey, out var isSymbolicLink))
			{
				if (isSymbolicLink is NSNumber linkNumber && linkNumber == directory)
				{
					fileSystemFileAttributeFlags |= FileAttributes.ReparsePoint;
				}
			}

			if (pathUrl.TryGetResource(NSUrl.IsPackageKey, out var isPackage))
			{
				if (isPackage is NSNumber packageNumber)
				{
					lfso.IsPackageFolder = packageNumber == directory;
				}
			}

			if (pathUrl.TryGetResource(NSUrl.FileSizeKey, out var size))
			{
				if (size is NSNumber fileSize)
				{
					lfso.Size = fileSize.Int64Value;
				}
			}

			// NSDate values are converted and stamped with a zero offset, so both dates are UTC.
			if (pathUrl.TryGetResource(NSUrl.CreationDateKey, out var creationDate))
			{
				if (creationDate is NSDate createdDate)
				{
					lfso.CreatedDate = new DateTimeOffset((DateTime)createdDate, TimeSpan.Zero);
				}
			}

			if (pathUrl.TryGetResource(NSUrl.ContentModificationDateKey, out var modificationDate))
			{
				if (modificationDate is NSDate modDate)
				{
					lfso.ModifiedDate = new DateTimeOffset((DateTime)modDate, TimeSpan.Zero);
				}
			}

			// Readable and writable default to false when their keys cannot be read, so ReadOnly
			// is set only when the item is known to be readable and not writable.
			var readable = false;
			var writable = false;
			if (pathUrl.TryGetResource(NSUrl.IsReadableKey, out var isReadable))
			{
				if (isReadable is NSNumber readableNumber)
				{
					readable = readableNumber == directory;
				}
			}
			if (pathUrl.TryGetResource(NSUrl.IsWritableKey, out var isWritable))
			{
				if (isWritable is NSNumber writableNumber)
				{
					writable = writableNumber == directory;
				}
			}

			if (readable && !writable)
			{
				fileSystemFileAttributeFlags |= FileAttributes.ReadOnly;
			}

			// An item with no flags gets Normal, which stands for "no other attributes". For
			// example, a visible, writable regular file ends up as Normal.
			if (fileSystemFileAttributeFlags == FileAttributes.None)
			{
				fileSystemFileAttributeFlags = FileAttributes.Normal;
			}

			lfso.Attributes = fileSystemFileAttributeFlags;

			return lfso;
		}

		/// <inheritdoc />
		public IEnumerable<LocalFileSystemObject> Enumerate([AllowNull] string path, SearchOption option = SearchOption.AllDirectories, bool files = true, bool folders = true,
			bool excludeHidden = true, [AllowNull] string searchPattern = "*")
		{
			// Arguments are checked here, outside the iterator method, so a null throws at the
			// call itself; EnumerateItems runs lazily and would throw only once iteration starts.
			path.ThrowIfNull(nameof(path));
			searchPattern.ThrowIfNull(nameof(searchPattern));

			return EnumerateItems(path, option, files, folders, excludeHidden, searchPattern);
		}

		/// <summary>
		/// Lazy iterator: the native enumerator is opened on the first MoveNext and disposed when
		/// iteration finishes or the consumer disposes the sequence early.
		/// </summary>
		private IEnumerable<LocalFileSystemObject> EnumerateItems(string path, SearchOption option, bool files, bool folders,
			bool excludeHidden, string searchPattern)
		{
			Regex wildcard = null;
			// searchPattern is a regular expression matched against the full path, not a file
			// glob. "*" or an empty pattern disables filtering, and a pattern such as "\.txt$"
			// keeps "/Users/u/a.txt".
			if (!string.IsNullOrEmpty(searchPattern) && !searchPattern.Equals("*", StringComparison.Ordinal))
			{
				wildcard = new Regex(searchPattern, RegexOptions.Compiled | RegexOptions.CultureInvariant);
			}

			using (var enumerator = GetEnumerator(path, new NSString[] { NSUrl.IsHiddenKey, NSUrl.IsDirectoryKey, NSUrl.IsWritableKey, NSUrl.IsReadableKey,
					NSUrl.IsRegularFileKey, NSUrl.IsPackageKey, NSUrl.IsSymbolicLinkKey, NSUrl.IsExcludedFromBackupKey, NSUrl.FileSizeKey, NSUrl.CreationDateKey,
					NSUrl.ContentModificationDateKey }, option, excludeHidden))
			{
				while (true)
				{
					var rawObject = enumerator.NextObject();
					if (rawObject == null)
						break;
					var value = rawObject as NSUrl;
					if (value == null)
						continue;

					// Every URL is fully materialised before filtering, and all the keys read
					// there were requested when the enumerator was created.
					var item = GetFileSystemObject(value);

					if (files && folders)
					{
						if (wildcard != null)
						{
							if (!wildcard.IsMatch(item.Path))
								continue;
						}

						yield return item;
						continue;
					}

					// Same selection rules as Count, but based on the TargetType worked out by
					// GetFileSystemObject; an item whose type could not be read is not Folder and
					// so counts as a file here.
					bool dir = item.TargetType == Services.TargetType.Folder;
					if (files && dir) // want files only - ignore directories
						continue;
					if (folders && !dir) // want folders only - ignore files
						continue;

					if (wildcard != null)
					{
						if (!wildcard.IsMatch(item.Path))
							continue;
					}

					yield return item;
				}
			}
		}

		/// <inheritdoc />
		[CanBeNull]
		public LocalFileSystemObject GetPath([AllowNull] string path)
		{
			// Returns a LocalFileSystemObject in every branch shown: found, missing, or
			// unreadable, with UnknownReason telling the failure cases apart.
			path.ThrowIfNull(nameof(path));

			NSFileManager manager = NSFileManager.DefaultManager;
			var directory = false;
			// FileExists also fills in directory, which is used both for building the URL and for
			// the fallback TargetType in the catch blocks.
			var fileExists = manager.FileExists(path, ref directory);

			if (!fileExists)
			{
				return new LocalFileSystemObject()
				{
					Path = path,
					TargetType = TargetType.Unknown,
					UnknownReason = TargetTypeUnknownReason.NotFound,
				};
			}

			try
			{

				// Passing the directory flag tells NSUrl whether this is a folder URL, so it does
				// not have to check the disk itself.
				var fileObject = new NSUrl(path, directory);
				var item = GetFileSystemObject(fileObject);
				return item;

			}
			catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
			{
				// The item existed a moment earlier, so its type is still known even though it
				// vanished before its attributes could be read.
				return new LocalFileSystemObject()
				{
					Path = path,
					TargetType = directory ? TargetType.Folder : TargetType.File,
					UnknownReason = TargetTypeUnknownReason.NotFound,
				};
			}
			catch (Exception ex) when (ex.IsFilePermissionOrIOException())
			{
				return new LocalFileSystemObject()
				{
					Path = path,
					TargetType = directory ? TargetType.Folder : TargetType.File,
					UnknownReason = TargetTypeUnknownReason.Permissions,
				};

			}
		}

		/// <inheritdoc />
		public bool Exists([AllowNull] string path)
		{
			path.ThrowIfNull(nameof(path));

			NSFileManager manager = NSFileManager.DefaultManager;
			var directory = false;
			// The directory out value is required by the call but ignored; a folder and a file
			// both count as existing.
			var fileExists = manager.FileExists(path, ref directory);

			return fileExists;
		}

		/// <inheritdoc />
		public string[] GetDirectoryNames([AllowNull] string path, [CanBeNull] string searchPattern = null, SearchOption searchOption = SearchOption.AllDirectories)
		{
			path.ThrowIfNull(nameof(path));

			// Unlike GetDirectories, this uses System.IO with a glob pattern such as "*data*" and
			// returns bare folder names, not full paths; it searches the whole subtree by default.
			var dir = new DirectoryInfo(path);
			return dir.GetDirectories(searchPattern ?? "*", searchOption).Select(x => x.Name).ToArray()
				?? throw new InvalidOperationException(
					"[NullGuard] Return value of method 'System.String[] Amazon.CloudDrive.Infrastructure.FileSystem::GetDirectoryNames(System.String,System.String,System.IO.SearchOption)' is null.");
		}

		/// <inheritdoc />
		public string[] GetDirectories([AllowNull] string path, [CanBeNull] string searchPattern = null, SearchOption searchOption = SearchOption.AllDirectories)
		{
			path.ThrowIfNull(nameof(path));

			var results = new List<string>();
			// No excludeHidden is passed, so the enumerator's default applies and hidden folders
			// are skipped.
			using (var enumerator = GetEnumerator(path, new NSString[] { NSUrl.IsHiddenKey, NSUrl.IsDirectoryKey }, searchOption))
			{
				// Create regex if we needed
				var wildcard = !string.IsNullOrEmpty(searchPattern) && !searchPattern.Equals("*", StringComparison.Ordinal)
					? new Regex(searchPattern, RegexOptions.Compiled | RegexOptions.CultureInvariant)
					: null;

				while (true)
				{
					var rawObject = enumerator.NextObject();
					if (rawObject == null)
						break;
					var value = rawObject as NSUrl;
					if (value == null)
						continue;

					if (value.TryGetResource(NSUrl.IsDirectoryKey, out var isDirectory))
					{
						var directory = (isDirectory as NSNumber).BoolValue;
						if (directory)
						{
							if (wildcard != null)
							{
								if (!wildcard.IsMatch(value.Path))
									continue;
							}

							results.Add(value.Path);
						}
					}
				}
			}

			return results.ToArray()
				?? throw new InvalidOperationException(
					"[NullGuard] Return value of method 'System.String[] Amazon.CloudDrive.Infrastructure.FileSystem::GetDirectories(System.String,System.String,System.IO.SearchOption)' is null.");
		}

		/// <inheritdoc />
		public bool IsPathTooLong([AllowNull] string path)
		{
			// Only validates the argument; for any non-null path it returns false.
			path.ThrowIfNull(nameof(path));

			//Mac is ok with super long path, Win10 has the option to remove limits for instance, so path just can't be too long on Mac.
			return false;
		}

		/// <inheritdoc />
		public void ViewInFileBrowser([AllowNull] string path)
		{
			path.ThrowIfNull(nameof(path));

			// A missing path is silently ignored rather than reported.
			if (!Exists(path))
				return;

			try
			{
				//Set attribute for file or folder to determine action
				var attributes = File.GetAttributes(path);

				//detect whether its a directory or file
				var isFolder = attributes.HasFlag(FileAttributes.Directory);
				// Check to decide the action to take for selected file on local system
				if (isFolder)
				{
					// If directory -> Open in finder
					NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromFilename(path));
				}
				else
				{
					// If file -> open in Finder and select file
					NSWorkspace.SharedWorkspace.SelectFile(path, string.Empty);
				}
			}
			catch (Exception ex)
			{
				// Failures are logged and swallowed, so a caller never sees an exception from a
				// failed reveal.
				App.Logger.Error(ex, $"Failed to open path {path}");
			}
		}

		/// <inheritdoc />
		public bool Move([AllowNull] string fromPath, [AllowNull] string toPath)
		{
			fromPath.ThrowIfNull(nameof(fromPath));
			toPath.ThrowIfNull(nameof(toPath));

			NSFileManager manager = NSFileManager.DefaultManager;
			// A non-null NSError is turned into an exception; otherwise the manager's own boolean
			// result is returned.
			var didMove = manager.Move(fromPath, toPath, out var error);
			if (error != null)
				throw new AmazonNSErrorException(error);

			return didMove;
		}

		/// <inheritdoc />
		public bool Delete([AllowNull] string path)
		{
			path.ThrowIfNull(nameof(path));

			// Deleting a path that does not exist counts as success and returns true. A path that
			// exists but is not deletable returns false without attempting the removal.
			NSFileManager manager = NSFileManager.DefaultManager;
			var directory = false;
			var fileExists = manager.FileExists(path, ref directory);
			if (!fileExists)
				return true;
			if (!manager.IsDeletableFile(path))
				return false;
			// The removal works on files and folders alike; a reported error is thrown rather than
			// returned as false.
			var didDelete = manager.Remove(path, out var error);
			if (error != null)
				throw new AmazonNSErrorException(error);
			return didDelete;
		}

		/// <inheritdoc />
		public bool MoveToTrash([AllowNull] string path)
		{
			path.ThrowIfNull(nameof(path));

			NSFileManager manager = NSFileManager.DefaultManager;
			var directory = false;
			// As with Delete, a missing path returns true. The URL of the item's new place in the
			// Trash is discarded.
			var fileExists = manager.FileExists(path, ref directory);
			if (!fileExists)
				return true;

			var file = new NSUrl(path, directory);

			var didDelete = manager.TrashItem(file, out _, out var error);
			if (error != null)
				throw new AmazonNSErrorException(error);
			return didDelete;
		}

		/// <inheritdoc />
		public bool Rename([AllowNull] string fromPath, [AllowNull] string toPath)
		{
			fromPath.ThrowIfNull(nameof(fromPath));
			toPath.ThrowIfNull(nameof(toPath));

			NSFileManager manager = NSFileManager.DefaultManager;
			// Same call as Move, so a rename to a path in another folder also moves the item.
			var didMove = manager.Move(fromPath, toPath, out var error);
			if (error != null)
				throw new AmazonNSErrorException(error);

			return didMove;
		}

		/// <inheritdoc />
		public bool TryGetFileSize([AllowNull] string path, out long size)
		{
			path.ThrowIfNull(nameof(path));

			// size stays 0 on every false return, whether the attributes could not be read, the
			// path is a folder, or no size was reported.
			size = 0;
			NSFileManager manager = NSFileManager.DefaultManager;
			NSFileAttributes attributes = manager.GetAttributes(path, out var error);
			if (error != null)
			{
				App.Logger.Error("failed to get file size of '{path}' because of {error}", path, error);
				return false;
			}

			if (attributes.Type is { } nsFileType && nsFileType == NSFileType.Directory)
			{
				App.Logger.Error("path {path} is a directory and doesn't have a size", path);
				return false;
			}

			if (!attributes.Size.HasValue)
			{
				App.Logger.Error("path {path} doesn't have a size", path);
				return false;
			}

			size = (long)attributes.Size;
			return true;
		}

		/// <inheritdoc />
		public long GetAvailableFreeSpace([AllowNull] string path)
		{
			path.ThrowIfNull(nameof(path));

			var drives = DriveInfo.GetDrives();
			long available = 0;
			path = PathEx.NormalizePathWithTrailingSlash(path);

			// Drives are tried with the longest name first, so the most specific mount wins. For
			// example, "/Volumes/Data/x" normalised to "/Volumes/Data/x/" matches "/Volumes/Data/"
			// before "/".
			foreach (var drive in drives.OrderByDescending(x => x.Name.Length))
			{
				var driveRootString = PathEx.NormalizePathWithTrailingSlash(drive.Name);
				if (path.StartsWith(driveRootString))
				{
					available = drive.AvailableFreeSpace;
					break;
				}
			}

			// If no drive root prefixes the path, 0 is returned.
			return available;
		}

		/// <inheritdoc />
		public bool HidePath([AllowNull] string path)
		{
			path.ThrowIfNull(nameof(path));

			// chflags replaces the whole flags word with the given value; the return value is 0 on
			// success.
			var result = chflags(path, chHiddenFlag);
			return result == 0;
		}

		/// <inheritdoc />
		public string GetPathRoot([AllowNull] string path)
		{
			path.ThrowIfNull(nameof(path));

			// For an existing path, the volume URL resource gives the mount root, for example "/"
			// for a file in the home folder.
			if (Exists(path))
			{
				var fileURL = NSUrl.FromFilename(path);
				var volume = fileURL.GetResourceValues(new NSString[] { NSUrl.VolumeURLKey }, out _).ValueForKey(NSUrl.VolumeURLKey) as NSUrl;
				return volume.Path ?? throw new InvalidOperationException(
					"[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Infrastructure.FileSystem::GetPathRoot(System.String)' is null.");
			}

			// For a missing path under /Volumes, the root is taken from the text;
			// "/Volumes/Backup/docs/a.txt" yields "/Volumes/Backup/". Other missing paths fall
			// back to the root separator.
			if (path.StartsWith(VolumesPath, StringComparison.InvariantCultureIgnoreCase))
			{
				return _volumePathRegex.Match(path).Groups[1].Value ?? throw new InvalidOperationException(
					"[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Infrastructure.FileSystem::GetPathRoot(System.String)' is null.");
			}

			return PathEx.DirectorySeparatorString ?? throw new InvalidOperationException(
				"[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Infrastructure.FileSystem::GetPathRoot(System.String)' is null.");
		}

		/// <inheritdoc />
		[ItemCanBeNull]
		public DriveDetails GetDriveDetails([AllowNull] string path)
		{
			path.ThrowIfNull(nameof(path));

			try
			{
				// Sorting names in descending order puts a name before any shorter name that is
				// its prefix, so FirstOrDefault picks the most specific mount containing the path.
				var drives = DriveInfo.GetDrives()
					.OrderByDescending(d => d.Name);

				var currentDrive = drives.FirstOrDefault(
					d => path.StartsWith(d.Name));

				var standardOutput = new NSPipe();
				var diskInfo = new NSTask
				{
					LaunchPath = DiskUtilCommand,
					Arguments = new[] { "info", currentDrive.Name },
					StandardOutput = standardOutput
				};
				// The output is read only after the process exits, and it is read once to the end
				// of the pipe.
				diskInfo.Launch();
				diskInfo.WaitUntilExit();

				// Only need to query pipe once
				var diskDetails = standardOutput.ReadHandle.ReadDataToEndOfFile().ToString();

				// Each flag is true when its label line is found in the output, and each text
				// field is the rest of its label line.
				var volumeIsSystemDrive = _systemDriveRegex.IsMatch(diskDetails) ? true : false;
				var volumeIsExternal = _externalRegex.IsMatch(diskDetails) ? true : false;
				var volumeIsRemovable = _removableRegex.IsMatch(diskDetails) ? true : false;
				var volumeIsReadOnly = _readOnlyRegex.IsMatch(diskDetails) ? true : false;
				var driveProtocol = _protocolRegex.Match(diskDetails).Groups[1].Value;
				var volumeLabel = _volumeNameRegex.Match(diskDetails).Groups[1].Value;
				var volumeUUID = _volumeUUIDRegex.Match(diskDetails).Groups[1].Value;
				var partitionUUID = _partitionUUIDRegex.Match(diskDetails).Groups[1].Value;

				// ExternalDriveIdentifier is the volume UUID followed by the partition UUID, and
				// is set only for external drives.
				return new DriveDetails()
				{
					Volume = currentDrive.Name,
					VolumeLabel = volumeLabel,
					DriveProtocol = driveProtocol,
					IsSystemDrive = volumeIsSystemDrive,
					IsExternal = volumeIsExternal,
					IsRemovable = volumeIsRemovable,
					IsReadOnly = volumeIsReadOnly,
					ExternalDriveIdentifier = volumeIsExternal ? volumeUUID + partitionUUID : null,
					DriveFormat = currentDrive.DriveFormat
				};
			}
			catch (Exception ex)
			{
				// Every exception is rethrown to the caller; a DriveNotFoundException is also
				// logged first.
				if (ex is DriveNotFoundException)
				{
					App.Logger.Error($"Unable to get drive info because the drive could not be found, see error:  {ex}");
				}

				throw;
			}
		}

		/// <inheritdoc />
		public void ExpireDriveDetails([AllowNull] string path)
		{
			// Only validates the argument; this class holds no cached drive details to expire.
			path.ThrowIfNull(nameof(path));
		}

		/// <inheritdoc />
		public bool TryCreateShortcut([AllowNull] string shortcutName, [AllowNull] string shortcutDescription, [AllowNull] string shortcutArguments)
		{
			shortcutName.ThrowIfNull(nameof(shortcutName));
			shortcutDescription.ThrowIfNull(nameof(shortcutDescription));
			shortcutArguments.ThrowIfNull(nameof(shortcutArguments));

			// Always returns false after checking its arguments, and no shortcut is created.
			return false;
		}

		/// <inheritdoc />
		public void DeleteShortcut([AllowNull] string shortcutName)
		{
			// Only validates the argument and performs no other action.
			shortcutName.ThrowIfNull(nameof(shortcutName));
		}
	}
}
