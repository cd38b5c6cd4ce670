/*
 * Handles photo library bundles of three kinds: says whether a path is a library or inside one,
 * returns the library or its contents folders, and lets a library name directories to skip. Every
 * out value is marked CanBeNull.
 */
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services;

public enum PhotoLibraryType
{
    ApplePhotos,
    AppleiPhoto,
    Aperture
}

public interface IPhotoLibraryService
{
    bool IsPhotoLibraryPath(string path);

    bool IsPhotoLibraryContent(string path, [CanBeNull] out string photoLibraryPath);

    bool TryGetPhotoLibrary(string path, [CanBeNull] out IPhotoLibrary photoLibrary);

    bool TryGetContentsFolder(string photoLibraryPath, [CanBeNull] out string[] contentsFolders);
}


public interface IPhotoLibrary
{
    string Path { get; }
    PhotoLibraryType Type { get; }

    bool ShouldSkipDirectoryInPhotoLibrary(string fullPath);
}
