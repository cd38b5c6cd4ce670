/*
 * Lists items inside a Photos library using the standard file-system walk, and tags each result
 * with the library it belongs to. It accepts any path the photo library service recognizes as
 * library content. GetTopLevelItems finds the enclosing library, lets the base class list the
 * directory, and wraps each entry with the library path. Paths with no library found yield an
 * empty list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Serilog;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public class PhotoLibraryFallbackEnumerator : StandardFileSystemEnumerator
    {
        private readonly IPhotoLibraryService _photoLibraryService;

        public PhotoLibraryFallbackEnumerator(IPhotoLibraryService photoLibraryService,
                                              IFileSystem fileSystem,
                                              ICustomerSettings customerSettings,
                                              ILogger logger,
                                              IFileSystemFilter fileSystemFilter)
            : base(fileSystem, customerSettings, logger, fileSystemFilter)
        {
            _photoLibraryService = photoLibraryService ?? throw new ArgumentNullException(nameof(photoLibraryService));
        }

        public override bool CanHandlePath(string rootPath)
            => _photoLibraryService.IsPhotoLibraryContent(rootPath, out _);

        public override async Task<IEnumerable<LocalFileSystemObject>> GetTopLevelItems(string rootPath)
        {
            if (_photoLibraryService.TryGetPhotoLibrary(rootPath, out var photoLibrary))
            {
                var fsos = await base.GetTopLevelItems(rootPath);
                // The wrapping is deferred, so each entry is wrapped when the caller enumerates
                // the result. It carries the library's path, which can differ from rootPath.
                return fsos.Select(fso => new PhotoLibraryFileSystemObject(fso, photoLibrary.Path));
            }
            return Enumerable.Empty<LocalFileSystemObject>();
        }
    }
}
