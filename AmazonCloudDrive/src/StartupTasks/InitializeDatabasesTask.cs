/*
 * A startup task whose run completes at once without doing any work. Its constructor only checks
 * that the cloud drive, files sync, manual download and manual upload databases are non-null, so
 * building the task requires all four to be supplied. It keeps no reference to any of them.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.FilesSync;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks
{
    public class InitializeDatabasesTask : StartupTask
    {
        public InitializeDatabasesTask(ICloudDriveDatabase cloudDriveDatabase, IFilesSyncDatabase filesSyncDatabase, IManualDownloadDatabase manualDownloadDatabase, IManualUploadDatabase manualUploadDatabase)
        {
            Check.NotNull(cloudDriveDatabase, nameof(cloudDriveDatabase));
            Check.NotNull(filesSyncDatabase, nameof(filesSyncDatabase));
            Check.NotNull(manualDownloadDatabase, nameof(manualDownloadDatabase));
            Check.NotNull(manualUploadDatabase, nameof(manualUploadDatabase));
        }

        protected override Task InternalRun(StartupContext args)
        {
            return Task.CompletedTask;
        }
    }
}
