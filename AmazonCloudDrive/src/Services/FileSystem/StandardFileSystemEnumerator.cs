using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <summary>
    /// Lists a root path and its direct children for upload, dropping anything the filter marks as
    /// ignored. Every public method rejects a null path.
    /// </summary>
    public class StandardFileSystemEnumerator : IFileSystemEnumerator
    {
        private readonly IFileSystem _fileSystem;
        private readonly ICustomerSettings _customerSettings;
        private readonly ILogger _logger;
        private readonly IFileSystemFilter _fileSystemFilter;

        public StandardFileSystemEnumerator(IFileSystem fileSystem, ICustomerSettings customerSettings, ILogger logger, IFileSystemFilter fileSystemFilter)
        {
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
            if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (fileSystemFilter == null) throw new ArgumentNullException(nameof(fileSystemFilter));

            _fileSystem = fileSystem;
            _customerSettings = customerSettings;
            _logger = logger;
            _fileSystemFilter = fileSystemFilter;
        }

        /// <summary>
        /// Determine if the StandardFileSystemEnumerator is capable of handling the path.
        /// </summary>
        /// <param name="rootPath">The path to test.</param>
        /// <returns><c>True</c>if the StandardFileSystemEnumerator can handle the given path. <c>False</c>otherwise.</returns>
        public virtual bool CanHandlePath(string rootPath)
        {
            if (rootPath == null) throw new ArgumentNullException(nameof(rootPath));

            // Every non-null path is accepted.
            return true;
        }

        public virtual Task<IEnumerable<LocalFileSystemObject>> GetTopLevelItems(string rootPath)
        {
            if (rootPath == null) throw new ArgumentNullException(nameof(rootPath));

            var rootFso = _fileSystem.GetPath(rootPath);

            if (rootFso == null)
            {
                _logger.Warning($"Received a null LocalFileSystemObject for: {rootPath}.");
                return Task.FromResult(Enumerable.Empty<LocalFileSystemObject>());
            }

            // Root folder is being ignored, do not enumerate subfolders. 
            // We maintain this check here in the enumerator, in addition to the Enumerate method, to cover the case of a manually added subfolder under a root (e.g. C:\Users\ABCD\Desktop\RootFolder)
            // Any manually added subfolder path (e.g. C:\Users\ABCD\Desktop\RootFolder\Subfolder) might bypass sync-roothfolder ignored checks.
            if (_fileSystemFilter.IsIgnored(rootFso, false))
            {
                _logger.Warning($"File/Folder ignored at: {rootPath}.");
                return Task.FromResult(Enumerable.Empty<LocalFileSystemObject>());
            }

            // Reached only for a root that is not ignored, so a missing but ignored root returns
            // an empty result instead of throwing. Other unknown reasons fall through to the
            // folder branch.
            if (rootFso.TargetType == TargetType.Unknown && rootFso.UnknownReason == TargetTypeUnknownReason.NotFound)
            {
                throw new FileOrFolderNotFoundAndTypeUnknownException(rootPath);
            }

            // If the target is a file, return immediately.
            if (rootFso.TargetType == TargetType.File)
            {
                // A file root yields a one-item sequence holding only the root.
                return Task.FromResult(LinqExtensions.FromSingle(rootFso));
            }
            else
            {
                // The root always comes first, followed by its immediate, non-ignored children.
                // Concat and Where are lazy, so the ignore filter runs when the caller iterates,
                // not inside this method.
                var items = LinqExtensions.FromSingle(rootFso).Concat(_fileSystem.Enumerate(rootPath, SearchOption.TopDirectoryOnly, true, true, _customerSettings.ExcludeHiddenFilesAndFolders, "*").Where((fso) => !_fileSystemFilter.IsIgnored(fso,false)));
                return Task.FromResult(items);
            }
        }
    }
}
