/*
 * Builds a two-part identifier for a file on macOS from the device number and file number that
 * Foundation reports for its path. When those attributes can't be read, it logs an error and still
 * returns an identifier so callers never get null. That fallback has an empty first part and a
 * second part derived from the path string.
 */
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Foundation;
using JetBrains.Annotations;
using NullGuard;
using Serilog;
using System;

namespace Amazon.CloudDrive.Config
{
    public class MacSystemFileIdentifier : ISystemFileIdentifier
    {
        private readonly ILogger _logger;

        public MacSystemFileIdentifier(ILogger logger)
        {
            if (logger == null) throw new ArgumentNullException(nameof(logger));

            _logger = logger;
        }

        public SystemFileIdentifier GetFileIdFromPath(TargetType targetType, string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            // The pattern binds attributes only when GetAttributes returns non-null, and both
            // numbers must also be present. Any missing value sends the call to the fallback.
            if (!(NSFileManager.DefaultManager.GetAttributes(path) is { } attributes) ||
                attributes.SystemNumber == null ||
                attributes.SystemFileNumber == null)
            {
                _logger.Error($"Failed to get SystemFileIdentifier for path = {path}");
                // The fallback keys on the path text rather than the file system, so it stays the
                // same only as long as the path does.
                return new SystemFileIdentifier(string.Empty, path.ToHashString());
            }

            // Both numbers are known to be non-null here and are turned into strings for the
            // identifier.
            var systemNumber = Convert.ToString(attributes.SystemNumber);
            var systemFileNumber = Convert.ToString(attributes.SystemFileNumber);
            return new SystemFileIdentifier(systemNumber, systemFileNumber);
        }
    }
}
