namespace Amazon.CloudDrive.Services.Enumeration
{
    using System;
    using System.Linq;
    using Amazon.CloudDrive.Database;
    using Amazon.CloudDrive.Diagnostics;
    using Amazon.CloudDrive.Services.FileSystem;
    using Amazon.CloudDrive.Services.FileSystem.Model;
    using Amazon.CloudDrive.Services.Schedules;
    using JetBrains.Annotations;

    /// <summary>
    /// Detects changes fso and FileOrFolder from local db record. 
    /// </summary>
    /// <remarks>
    /// This service has a hard dependency on app settings.
    /// Before using this service, app settings must be configured
    /// with valid change indicator combinations.
    /// 
    /// It depends on the folder system to provide all the changes that it can detect.
    /// If the folder system provides changes that is not detectable by this service,
    /// it will get classified as ChangeIndicator.None flag.
    /// </remarks>
    public sealed class BackupFileChangeDetector : IBackupFileChangeDetector
    {
        private readonly IAppSettings _appSettings;
        private readonly ISystemFileIdentifier _systemFileIdentifier;

        public BackupFileChangeDetector(IAppSettings appSettings, ISystemFileIdentifier systemFileIdentifier)
        {
            if (appSettings == null) throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");
            if (systemFileIdentifier == null) throw new ArgumentNullException("systemFileIdentifier", "[NullGuard] systemFileIdentifier is null.");

            _appSettings = appSettings;
            _systemFileIdentifier = systemFileIdentifier;
        }

        ///<inheritdoc cref="IFileChangeDetector{TRecord}"/>
        /// <remarks>
        /// We only detect changes for a file, since every files has a file size associated with it
        /// and we cannot detect size for a folder.
        /// Returns ChangeIndicator.None in all other cases.
        /// </remarks>
        public ChangeIndicator DetectChanges(IAutoSaveRecord record, IFileSystemObject fso, SystemFileIdentifier systemFileIdentifier = null)
        {
            if (record == null) throw new ArgumentNullException("record", "[NullGuard] record is null.");
            if (fso == null) throw new ArgumentNullException("fso", "[NullGuard] fso is null.");

            // Folders have no comparable size, so they never report a change.
            if (record.TargetType == TargetType.Folder) return ChangeIndicator.None;

            ChangeIndicator changes = ChangeIndicator.None;

            if (record.Size != fso.Size)
                changes = changes.SetFlags(ChangeIndicator.Size);

            if (record.ModifiedDate != fso.ModifiedDate)
                changes = changes.SetFlags(ChangeIndicator.ModifiedDate);

            // A caller-supplied identifier skips the lookup from the path; if neither it nor the
            // record has one, identifier changes are not reported.
            systemFileIdentifier = systemFileIdentifier ?? _systemFileIdentifier.GetFileIdFromPath(fso.TargetType, fso.Path);
            if (systemFileIdentifier != null && record.SystemFileIdentifier != null)
            {
                // Both parts differing is reported as one SystemFileIdentifier flag, not as
                // DeviceNumber plus FileNumber.
                if (record.SystemFileIdentifier.DeviceIdentifier != systemFileIdentifier.DeviceIdentifier &&
                    record.SystemFileIdentifier.FileIdentifier != systemFileIdentifier.FileIdentifier)
                {
                    changes = changes.SetFlags(ChangeIndicator.SystemFileIdentifier);
                }
                else if (record.SystemFileIdentifier.DeviceIdentifier != systemFileIdentifier.DeviceIdentifier)
                {
                    changes = changes.SetFlags(ChangeIndicator.DeviceNumber);
                }
                else if (record.SystemFileIdentifier.FileIdentifier != systemFileIdentifier.FileIdentifier)
                {
                    changes = changes.SetFlags(ChangeIndicator.FileNumber);
                }
            }

            return changes;
        }

        ///<inheritdoc cref="IFileChangeDetector{TRecord}"/>
        public bool HasChanged(ChangeIndicator changes, BackupScanType backupScanType)
        {
            // Both lists must be configured even when only one scan type is asked for; otherwise
            // nothing counts as changed and a health metric is raised.
            if (_appSettings.QuickScanChangeIndicatorCombinations == null ||
                !_appSettings.QuickScanChangeIndicatorCombinations.Any() ||
                _appSettings.DeepScanChangeIndicatorCombinations == null ||
                !_appSettings.DeepScanChangeIndicatorCombinations.Any())
            {
                App.AddHealthMetric(HealthMetrics.BackupFileChangeDetector.InvalidOrMissingIndicators, 1);
                return false; // Don't know how to recover, so return false
            }

            switch (backupScanType)
            {
                case BackupScanType.QuickScan:
                    // Each configured combination is a flag set that must all be present; with
                    // Size|ModifiedDate configured, a size-only change does not match.
                    return _appSettings.QuickScanChangeIndicatorCombinations
                                       .Any(x => changes.HasFlag(x));

                case BackupScanType.DeepScan:
                    return _appSettings.DeepScanChangeIndicatorCombinations
                                       .Any(x => changes.HasFlag(x));

                default:
                    // New scan types must be added here explicitly rather than falling through to
                    // a default answer.
                    throw new ArgumentOutOfRangeException("BackupScanType " + backupScanType + " needs setup");
            }
        }
    }
}
