using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    /// <summary>
    /// View model of the backup configuration window: the item being created or edited, the cloud
    /// path its uploads go to, and which ends the user may change.
    /// </summary>
    public class BackupConfigurationViewModel : ReactiveLiteObject
    {
        private const string CloudPathSeparator = " > ";

        private readonly IBackupPathMapper _backupPathMapper;
        private readonly Func<CloudDrivePickerViewModel> _cloudDrivePickerViewModelFactory;

        private ScheduledBackupItem _backupItem;
        private string _cloudPath;
        private bool _canChangeSource;
        private bool _canChangeDestination;
        private CloudDrivePickerViewModel _cloudDrivePickerViewModel;

        public BackupConfigurationViewModel([NotNull] IBackupPathMapper backupPathMapper,
            [NotNull] Func<CloudDrivePickerViewModel> cloudDrivePickerViewModelFactory)
        {
            _backupPathMapper = backupPathMapper ?? throw new ArgumentNullException(nameof(backupPathMapper));
            _cloudDrivePickerViewModelFactory = cloudDrivePickerViewModelFactory ?? throw new ArgumentNullException(nameof(cloudDrivePickerViewModelFactory));
        }

        public BackupConfigurationMode BackupConfigurationMode { get; private set; }

        public string BackupConfigurationHeader => BackupConfigurationMode == BackupConfigurationMode.Edit
            ? Strings.clouddrive_desktop_backupconfiguration_windowtitle
            : Strings.clouddrive_desktop_backup_addscheduledbackup;

        public ScheduledBackupItem BackupItem
        {
            get => _backupItem;
            private set => this.RaiseAndSetIfChanged(ref _backupItem, value);
        }

        /// <summary>The destination shown to the user, its folder names joined by " > ".</summary>
        public string CloudPath
        {
            get => _cloudPath;
            private set => this.RaiseAndSetIfChanged(ref _cloudPath, value);
        }

        public bool CanChangeSource
        {
            get => _canChangeSource;
            private set => this.RaiseAndSetIfChanged(ref _canChangeSource, value);
        }

        public bool CanChangeDestination
        {
            get => _canChangeDestination;
            private set => this.RaiseAndSetIfChanged(ref _canChangeDestination, value);
        }

        /// <summary>Created on first use, for the cloud folder picker of the destination.</summary>
        public CloudDrivePickerViewModel CloudDrivePickerViewModel => _cloudDrivePickerViewModel ??= _cloudDrivePickerViewModelFactory();

        /// <summary>
        /// Takes the item of the parameters. A new item (create, auto-connect) takes the customer's
        /// default filter, interval and duplicate option; an edited one keeps its own.
        /// </summary>
        public async Task LoadConfiguration([NotNull] BackupConfigurationParams param)
        {
            if (param == null)
            {
                throw new ArgumentNullException(nameof(param));
            }

            BackupConfigurationMode = param.BackupConfigurationMode;
            RaisePropertyChanged(nameof(BackupConfigurationHeader));
            CanChangeSource = param.CanChangeSource;
            CanChangeDestination = param.CanChangeDestination;

            var item = param.BackupItem ?? new ScheduledBackupItem(string.Empty);
            if (param.BackupConfigurationMode != BackupConfigurationMode.Edit)
            {
                item.ContentFilter = param.DefaultContentFilter;
                item.Interval = param.DefaultBackupItemInterval ?? new BackupItemInterval();
                item.AvoidDuplicates = param.DefaultAvoidDuplicates;
                item.IsExternal = param.IsExternal;
            }

            BackupItem = item;
            await UpdateCloudPath().ConfigureAwait(false);
        }

        public void SetLocalPath([NotNull] string localPath)
        {
            BackupItem.Path = localPath ?? throw new ArgumentNullException(nameof(localPath));
            if (string.IsNullOrEmpty(BackupItem.DestinationNodeId))
            {
                UpdateCloudPath().Wait();
            }
        }

        /// <summary>A null node (nothing picked) keeps the current destination.</summary>
        public async Task SetDestination([CanBeNull] string nodeId)
        {
            if (string.IsNullOrEmpty(nodeId))
            {
                return;
            }

            BackupItem.DestinationNodeId = nodeId;
            await UpdateCloudPath().ConfigureAwait(false);
        }

        /// <summary>
        /// The chosen destination's folders, or for a new item without one the folders that will be
        /// created for its local folder.
        /// </summary>
        private async Task UpdateCloudPath()
        {
            IEnumerable<string> segments;
            if (!string.IsNullOrEmpty(BackupItem.DestinationNodeId))
            {
                segments = await _backupPathMapper.GetCloudPathSegmentsFromNodeId(BackupItem.DestinationNodeId).ConfigureAwait(false);
            }
            else
            {
                segments = string.IsNullOrEmpty(BackupItem.Path)
                    ? null
                    : _backupPathMapper.GetSuggestedCloudPathSegmentsForLocalPath(BackupItem.Path);
            }

            CloudPath = segments == null ? null : string.Join(CloudPathSeparator, segments.Where(s => !string.IsNullOrEmpty(s)));
        }
    }
}
