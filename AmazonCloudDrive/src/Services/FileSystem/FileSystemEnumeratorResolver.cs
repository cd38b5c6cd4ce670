/*
 * Picks one of three folder walkers, all injected once at construction, by asking the photo
 * library walkers in turn whether they accept the path. The same walker instances are handed to
 * every caller.
 */
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public class FileSystemEnumeratorResolver : IFileSystemEnumeratorResolver
    {
        /// <summary>
        /// These are readonly, so the set of walkers a resolver can choose from is fixed for its
        /// lifetime.
        /// </summary>
        private readonly StandardFileSystemEnumerator _standardFolderEnumerator;
        private readonly PhotoLibraryEnumerator _photoLibraryEnumerator;
        private readonly PhotoLibraryFallbackEnumerator _photoLibraryFallbackEnumerator;

        public FileSystemEnumeratorResolver(
            [NotNull] StandardFileSystemEnumerator standardFolderEnumerator,
            [NotNull] PhotoLibraryEnumerator photoLibraryEnumerator,
            [NotNull] PhotoLibraryFallbackEnumerator photoLibraryFallbackEnumerator)
        {
            _standardFolderEnumerator = standardFolderEnumerator;
            _photoLibraryEnumerator = photoLibraryEnumerator;
            _photoLibraryFallbackEnumerator = photoLibraryFallbackEnumerator;
        }

        public IFileSystemEnumerator GetEnumerator([NotNull] string path)
        {
            // The photo library walker takes priority; the fallback walker is tried only when the
            // main one declines the path, and the standard walker handles every other path.
            if(_photoLibraryEnumerator.CanHandlePath(path))
            {
                return _photoLibraryEnumerator;
            }

            if (_photoLibraryFallbackEnumerator.CanHandlePath(path))
            {
                return _photoLibraryFallbackEnumerator;
            }

            // Reached only when both photo library walkers decline, so every path gets a walker
            // and null is never returned.
            return _standardFolderEnumerator;
        }
    }
}
