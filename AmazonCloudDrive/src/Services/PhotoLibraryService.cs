/*
 * Recognises macOS photo library bundles and locates their media folders. A path counts as a
 * library when it ends in one of two bundle extensions and Foundation reports a type identifier
 * listed in the type table. Content paths are trimmed back to the bundle root before that check,
 * and TryGetPhotoLibrary combines these steps to build a MacPhotoLibrary. TryGetContentsFolder
 * lists the Masters or Originals folders through the injected file system and logs when none are
 * returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FileSystem;
using Foundation;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services
{
	/// <inheritdoc />
	public class PhotoLibraryService : IPhotoLibraryService
	{
		/// <summary>
		/// Bundle extension matched case-insensitively at the end of a library path.
		/// </summary>
		private const string PhotoLibraryExtension = ".photoslibrary";
		/// <summary>
		/// Second accepted bundle extension, handled alongside the first.
		/// </summary>
		private const string MigratedPhotosLibraryExtension = ".migratedPhotoLibrary";

		/// <summary>
		/// Maps each accepted uniform type identifier to its library type; two different
		/// identifiers both map to AppleiPhoto.
		/// </summary>
		private static readonly Dictionary<string, PhotoLibraryType> PhotoLibraryTypeIdentifierValues = new Dictionary<string, PhotoLibraryType>
		{
			{"com.apple.photo.library", PhotoLibraryType.AppleiPhoto},
			{"com.apple.aperture.library", PhotoLibraryType.Aperture},
            {"com.apple.migratedphotolibrary", PhotoLibraryType.AppleiPhoto},
			{"com.apple.photos.library", PhotoLibraryType.ApplePhotos},
		};

		/// <summary>
		/// Standard user folders, rejected by exact string match before any extension search, so
		/// these common folders never reach the type lookup.
		/// </summary>
		private static readonly List<string> KnownNotPhotosLibraries = new List<string>
        {
			FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.UserDirectory),
			FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.DesktopDirectory),
			FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.DocumentDirectory),
			FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.MusicDirectory),
			FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.PicturesDirectory),
			FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.MoviesDirectory),
			FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.LibraryDirectory),
			FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.ApplicationDirectory),
        };

		private readonly ILogger _logger;
		private readonly IFileSystem _fileSystem;

		public PhotoLibraryService(ILogger logger, IFileSystem fileSystem)
		{
			_logger = logger;
			_fileSystem = fileSystem;
		}

		/// <inheritdoc />
		public bool IsPhotoLibraryPath(string path)
		{
			if (path == null)
			{
				throw new ArgumentNullException(nameof(path));
			}
			bool result = false;
			// Both extension tests ignore case, so ".PhotosLibrary" also matches; only then is the
			// type identifier read from disk.
			if (path.EndsWith(PhotoLibraryExtension, StringComparison.InvariantCultureIgnoreCase) || path.EndsWith(MigratedPhotosLibraryExtension, StringComparison.InvariantCultureIgnoreCase))
			{
				var typeIdentifier = GetTypeIdentifier(path);
				// The extension alone is not enough: the bundle must also report one of the type
				// identifiers listed in the table.
				result = PhotoLibraryTypeIdentifierValues.ContainsKey(typeIdentifier);
			}

			return result;
		}

		/// <inheritdoc />
		public bool IsPhotoLibraryContent(string path, [CanBeNull] out string photoLibraryPath)
		{
			if (path == null)
			{
				throw new ArgumentNullException(nameof(path));
			}
			photoLibraryPath = null;

			// This is an exact string comparison, so only a path identical to one of the listed
			// folders is rejected here.
			if (KnownNotPhotosLibraries.Contains(path))
			{
				return false;
			}

			// Quick filter that uses case-sensitive Contains, ahead of the case-insensitive index
			// searches below.
			if (!path.Contains(PhotoLibraryExtension) && !path.Contains(MigratedPhotosLibraryExtension))
			{
				return false;
			}

			var s = path;

			// Cuts everything after the bundle extension to reach the library root. For example,
			// ".../Photos Library.photoslibrary/originals/0/a.jpg" becomes ".../Photos
			// Library.photoslibrary".
			var index = path.IndexOf(PhotoLibraryExtension, StringComparison.InvariantCultureIgnoreCase);
			// When the extension already ends the path, index plus length equals the length and
			// nothing is removed. The library root itself therefore counts as its own content.
			if (index >= 0 && index + PhotoLibraryExtension.Length < s.Length)
			{
				s = s.Remove(index + PhotoLibraryExtension.Length);
			}

			var altIndex = path.IndexOf(MigratedPhotosLibraryExtension, StringComparison.InvariantCultureIgnoreCase);
			// The second extension is located in the original path but applied to the possibly
			// trimmed string, and only when it ends before that string does.
			if (altIndex >= 0 && altIndex + MigratedPhotosLibraryExtension.Length < s.Length)
			{
				s = s.Remove(path.IndexOf(MigratedPhotosLibraryExtension, StringComparison.InvariantCultureIgnoreCase) + MigratedPhotosLibraryExtension.Length);
			}

			// The trimmed candidate must still pass the full extension and type-identifier check
			// before it is reported.
			if (IsPhotoLibraryPath(s))
			{
				photoLibraryPath = s;
			}

			return photoLibraryPath != null;
		}

		/// <inheritdoc />
		public bool TryGetPhotoLibrary(string path, [CanBeNull] out IPhotoLibrary photoLibrary)
		{
			if (path == null)
			{
				throw new ArgumentNullException(nameof(path));
			}
			photoLibrary = null;

			var pathIsDirectory = false;
			// The path must exist. The ref flag tells whether it is a directory; for a file, its
			// parent directory is examined instead.
			if (NSFileManager.DefaultManager.FileExists(path, ref pathIsDirectory))
			{
				photoLibrary = pathIsDirectory ? InternalTryGetPhotoLibrary(path) : InternalTryGetPhotoLibrary(path.GetParentPath());
			}

			return photoLibrary != null;
		}

		public bool TryGetContentsFolder(string photoLibraryPath, [CanBeNull] out string[] contentsFolderPaths)
		{
			if (photoLibraryPath == null)
			{
				throw new ArgumentNullException(nameof(photoLibraryPath));
			}
			// Lists only immediate subfolders whose names end in Masters or Originals, matched
			// case-insensitively with (?i).
			contentsFolderPaths = _fileSystem.GetDirectories(photoLibraryPath, @"(?i)\b(Masters$|Originals$)", SearchOption.TopDirectoryOnly);
			// Only a null result counts as failure. An empty array still returns true.
			if (contentsFolderPaths == null)
			{
				_logger.Error("Couldn't find Masters or Originals folder under the photo library path: {0}", photoLibraryPath);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns the factory created BundleIdentifier
		/// </summary>
		private string GetTypeIdentifier(string path)
		{
			// Builds a file URL so Foundation can be asked for the item's resource values.
			var url = NSUrl.FromFilename(path);

			NSError errors;
			// Requests only the type identifier key, so at most that one entry is expected back.
			var resources = url.GetResourceValues(new[] {NSUrl.TypeIdentifierKey}, out errors);
			if (errors != null)
			{
				// A lookup error is raised as an exception instead of being folded into a null
				// result.
				throw new NSErrorException(errors);
			}

			// A missing dictionary, no values, or a first key other than the type identifier key
			// yields null.
			if (resources == null || resources.Keys.Length == 0 || resources.Keys[0].ToString() != NSUrl.TypeIdentifierKey ||
			    resources.Values.Length == 0)
			{
				return null;
			}

			return resources.Values[0].ToString();
		}

		private IPhotoLibrary InternalTryGetPhotoLibrary(string directory)
		{
			// Trims the directory back to its library root; only paths that pass the full library
			// check continue.
			if (IsPhotoLibraryContent(directory, out var photoLibraryPath))
			{
				var typeIdentifier = GetTypeIdentifier(photoLibraryPath);
				// Reads the type identifier again for the root and maps it through the same table
				// to choose the library type.
				var photoLibraryType = PhotoLibraryTypeIdentifierValues[typeIdentifier];
				return new MacPhotoLibrary(photoLibraryPath, photoLibraryType);
			}

			return null;
		}
	}
}
