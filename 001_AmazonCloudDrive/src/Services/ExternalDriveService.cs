using System;
using System.IO;
using System.Linq;
using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Drive details from the file system, and the search for a backed-up external drive among the
    /// mounted drives by its identifier.
    /// </summary>
    public class ExternalDriveService : IExternalDriveService
    {
        private readonly IFileSystem _fileSystem;

        public ExternalDriveService(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public DriveDetails GetDetails(string path)
        {
            return _fileSystem.GetDriveDetails(path);
        }

        /// <summary>
        /// The details read again from the drive, not from the cache.
        /// </summary>
        public DriveDetails GetConfigFileDriveDetails(string path)
        {
            _fileSystem.ExpireDriveDetails(path);
            return _fileSystem.GetDriveDetails(path);
        }

        /// <summary>
        /// Null when no mounted drive has the identifier; else its details, and true when it is
        /// now mounted somewhere other than where path lies.
        /// </summary>
        public Tuple<DriveDetails, bool> HasExternalDriveChanged(string driveIdentifier, string path)
        {
            var details = DriveInfo.GetDrives()
                .Where(d => d.IsReady)
                .Select(d => GetConfigFileDriveDetails(d.RootDirectory.FullName))
                .FirstOrDefault(d => d?.ExternalDriveIdentifier != null && d.ExternalDriveIdentifier == driveIdentifier);

            return details == null
                ? null
                : Tuple.Create(details, !(path ?? string.Empty).StartsWith(details.Volume ?? string.Empty, StringComparison.Ordinal));
        }
    }
}
