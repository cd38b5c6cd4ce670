/*
 * Looks up DriveDetails for a path, including a config file variant. It also checks whether an
 * identified drive changed, returning the details paired with a bool.
 */
using System;
using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.Services
{
    public interface IExternalDriveService
    {
        DriveDetails GetDetails(string path);

        Tuple<DriveDetails, bool> HasExternalDriveChanged(string driveIdentifier, string path);

        public DriveDetails GetConfigFileDriveDetails(string path);
    }
}
