/*
 * Change detector for auto-save records that adds a check deciding whether given change indicators
 * count as changed for one backup scan type.
 */
using System.Collections.Concurrent;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Enumeration;

public interface IBackupFileChangeDetector : IFileChangeDetector<Amazon.CloudDrive.Database.IAutoSaveRecord>
{
    bool HasChanged(ChangeIndicator changes, BackupScanType backupScanType);
}
