/*
 * Drive lookups here never throw to the caller: a failed lookup is logged as a warning and becomes
 * null. HasExternalDriveChanged first tries the drive at the given path and, only when that drive
 * is missing or reports another identifier, scans the roots of all ready drives.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <summary>
    /// Finds the drive a path is on, and where an external drive known by its identifier is mounted
    /// now: at the schedule's path (unchanged), at another mount point (changed), or nowhere (null).
    /// </summary>
    public class ExternalDriveService : IExternalDriveService
    {
        private readonly IFileSystem _fileSystem;
        private readonly ILogger _logger;

        public ExternalDriveService([NotNull] IFileSystem fileSystem, [NotNull] ILogger logger)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        [CanBeNull]
        public DriveDetails GetDetails(string path)
        {
            // Any exception from the file system, not only a missing drive, ends as a null result.
            try
            {
                return _fileSystem.GetDriveDetails(path);
            }
            catch (Exception e)
            {
                _logger.Warning(e, "No drive details for {path}", path);
                return null;
            }
        }

        [CanBeNull]
        public Tuple<DriveDetails, bool> HasExternalDriveChanged(string driveIdentifier, string path)
        {
            // The path is looked up only when it exists as a folder; a missing folder goes
            // straight to the scan below.
            var details = Directory.Exists(path) ? GetDetails(path) : null;
            if (details != null && details.ExternalDriveIdentifier == driveIdentifier)
                return Tuple.Create(details, false);

            // Drives are tried in the order DriveInfo.GetDrives lists them, and the first root
            // reporting the identifier wins. A root whose lookup fails gives null and is skipped.
            // With no match the method returns null, not a tuple, so callers must tell "not
            // mounted" from "unchanged" (false) and "moved" (true).
            var moved = DriveInfo.GetDrives()
                .Where(d => d.IsReady)
                .Select(d => GetDetails(d.RootDirectory.FullName))
                .FirstOrDefault(d => d != null && d.ExternalDriveIdentifier == driveIdentifier);
            return moved == null ? null : Tuple.Create(moved, true);
        }

        [CanBeNull]
        public DriveDetails GetConfigFileDriveDetails(string path)
        {
            return GetDetails(path);
        }
    }
}
