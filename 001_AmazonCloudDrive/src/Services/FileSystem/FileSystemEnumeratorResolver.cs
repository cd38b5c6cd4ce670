using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public class FileSystemEnumeratorResolver : IFileSystemEnumeratorResolver
    {
        private readonly StandardFileSystemEnumerator _standardFolderEnumerator;
        private readonly PhotoLibraryEnumerator _photoLibraryEnumerator;
        private readonly PhotoLibraryFallbackEnumerator _photoLibraryFallbackupEnumerator;

        public FileSystemEnumeratorResolver(
            [NotNull] StandardFileSystemEnumerator standardFolderEnumerator,
            [NotNull] PhotoLibraryEnumerator photoLibraryEnumerator,
            [NotNull] PhotoLibraryFallbackEnumerator photoLibraryFallbackupEnumerator)
        {
            _standardFolderEnumerator = standardFolderEnumerator;
            _photoLibraryEnumerator = photoLibraryEnumerator;
            _photoLibraryFallbackupEnumerator = photoLibraryFallbackupEnumerator;
        }

        public IFileSystemEnumerator GetEnumerator([NotNull] string path)
        {
            // The photo library walker takes priority; the fallback walker is tried only when the
            // main one declines the path, and the standard walker handles every other path.
            if(_photoLibraryEnumerator.CanHandlePath(path))
            {
                return _photoLibraryEnumerator;
            }

            if (_photoLibraryFallbackupEnumerator.CanHandlePath(path))
            {
                return _photoLibraryFallbackupEnumerator;
            }

            return _standardFolderEnumerator;
        }
    }
}
