/*
 * Handles dropped paths for the option tagged "Selected", taking one of two routes chosen by the
 * drive window view model's EnableCXUploadSimplification flag. With the flag on, each accepted
 * path becomes its own backup, created and scanned by the backup scanner service. Rejected folders
 * are grouped by warning text and reported in warning dialogs. With the flag off, the drop first
 * goes through a media-file scan under an overlay. Then the user picks a cloud node and the paths
 * are enumerated as a one-time backup to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using static Amazon.CloudDrive.HealthMetrics;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.DriveWindow;
using JetBrains.Annotations;
using NullGuard;
using Splat;

namespace Amazon.CloudDrive.Services.DragDrop
{
    [UsedImplicitly]
    public class ChooseDestinationOption : BaseOption
    {
        private readonly ICloudNodeProvider _cloudNodeProvider;
        private readonly IHealthMetricService _healthMetricService;
        private readonly IEventService _eventService;
        private readonly IBackupScannerService _backupScannerService;
        private readonly IAllowedScheduleFolderStrategy _allowedScheduleFolderStrategy;
        private readonly IDriveWindowService _driveWindowService;
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Filled from the Splat locator on the first read of EnableCXUploadSimplification and
        /// reused for later drops.
        /// </summary>
        private DriveWindowViewModel _driveWindowViewModel;

        public ChooseDestinationOption(
            IEnumerationService enumerationService,
            IEventService eventService,
            ICloudNodeProvider cloudNodeProvider,
            IDriveWindowService windowService,
            IAppSettings appSettings,
            IHealthMetricService healthMetricsService,
            IBackupScannerService backupScannerService,
            IAllowedScheduleFolderStrategy allowedScheduleFolderStrategy,
            IDriveWindowService driveWindowService,
            IFileSystem fileSystem)
            : base(enumerationService, eventService, windowService, appSettings)
        {
            _eventService = eventService;
            _cloudNodeProvider = cloudNodeProvider;
            _healthMetricService = healthMetricsService;
            _backupScannerService = backupScannerService;
            _allowedScheduleFolderStrategy = allowedScheduleFolderStrategy;
            _driveWindowService = driveWindowService;
            _fileSystem = fileSystem;
        }

        protected override string MetricTagName => "Selected";

        private bool EnableCXUploadSimplification
        {
            get
            {
                // The locator is queried only while the field is still null, so the view model
                // found on the first read is kept for every later drop.
                _driveWindowViewModel ??= Locator.Current.GetService<DriveWindowViewModel>();
                return _driveWindowViewModel.EnableCXUploadSimplification;
            }
        }
        
        protected override async Task DoOnDrop(IEnumerable<string> paths)
        {
            if (EnableCXUploadSimplification)
            {
                // Backup tasks are gathered here and awaited together only after every warning
                // dialog has been started.
                var tasks = new List<Task>();
                var invalidFoldersWarnings = new Dictionary<string, List<string>>(); // key is warning, value is a list of folder names with this warning.
                
                foreach (var path in paths)
                {
                    // Check if one of the paths is invalid (for instance, C:\Windows)
                    var invalidFolderWarningKey = string.IsNullOrEmpty(path) ? 
                        string.Empty :  _allowedScheduleFolderStrategy.GetScheduleFolderWarning(path);
                    // A null or empty path gets an empty warning key and also fails the valid-path
                    // test below, so it is skipped with neither a warning nor a backup.
                    if (!string.IsNullOrEmpty(invalidFolderWarningKey))
                    {
                        // Keep track of the invalid folders / key to show all invalid folders in a single warning dialog box later.
                        if (!invalidFoldersWarnings.ContainsKey(invalidFolderWarningKey))
                            invalidFoldersWarnings.Add(invalidFolderWarningKey, new List<string>());

                        // Only the folder's name, taken from the file system path object, is
                        // listed in the dialog, not the full path.
                        var warningFile = _fileSystem.GetPath(path);
                        invalidFoldersWarnings[invalidFolderWarningKey].Add(warningFile.Name);
                    }
                    else if(!string.IsNullOrEmpty(path))
                    {
                        // One health metric is recorded per backup started, so dropping three
                        // accepted folders records it three times.
                        App.AddHealthMetric(
                            HealthMetrics.CXSimplification.BackupCreatedUsingDragDrop);
                        // Each accepted path starts its own create-and-scan task at once, without
                        // waiting for the previous one to finish.
                        tasks.Add(_backupScannerService.CreateAndScanBackup(path));
                    }
                }

                // Show invalid paths dialog box.
                foreach (var invalidFolderKeys in invalidFoldersWarnings)
                {
                    // The warning text depends on how many folders share a key: exactly one uses
                    // the key itself, and two or more use the strategy's plural form of it.
                    var singularFolderCount = invalidFolderKeys.Value.Count;
                    var warningWithFolderInfo = singularFolderCount == 1
                        ? invalidFolderKeys.Key
                        : _allowedScheduleFolderStrategy.GetWarningPlural(invalidFolderKeys.Key);
                    
                    // Show only 10 of the invalid folders, otherwise we would show too many files.
                    var foldersList = invalidFolderKeys.Value.Count > 10 
                        ? invalidFolderKeys.Value.GetRange(0, 10) 
                        : invalidFolderKeys.Value;

                    // For example, twelve folders under one key produce the plural warning
                    // followed by the first ten folder names, one per line, and the other two are
                    // left out.
                    var information = warningWithFolderInfo + Environment.NewLine +
                                       string.Join(Environment.NewLine, foldersList);
                    var title = Strings.clouddrive_desktop_schedules_warningmessage_folders_not_backedup;
                    // The dialog is started on the thread pool and not awaited, so the backups
                    // below are awaited without waiting for the user to close any warning; one
                    // dialog is shown per distinct warning key.
                    Task.Run(async () => await _driveWindowService.ShowModalDialog(ds => ds.ShowWarning(title, information))
                        .ConfigureAwait(false));
                }

                // A failure from any create-and-scan task surfaces here, and returning afterwards
                // keeps this route away from the picker and one-time backup flow below.
                await Task.WhenAll(tasks);
                return;
            }
            
            string nodeId;
            try
            {
                // The overlay shown here is removed in the finally block, so it is cleared on
                // success, on an early return and on error.
                ShowDragDropScanningOverlay();
                
                // The media scan runs on the thread pool; a false result ends the drop with no
                // screen change, picker or upload.
                var result = await Task.Run(
                        async () => await EnumerateSearchForMediaFiles(paths).ConfigureAwait(false)
                    ).ConfigureAwait(false);

                if (!result)
                    return;

                // After a successful scan the window switches to the Backup screen, tagged as
                // launched from drag and drop, before the node picker opens.
                SetSelectedScreen(Screen.Backup, DriveWindowLaunchSource.FromDragAndDrop);
            }
            catch (Exception ex)
            {
                // Errors are logged and counted as a health metric, then rethrown unchanged so the
                // caller still sees the failure.
                App.Logger.Debug(ex, "The Drag and Drop scanning files had an error.");
                _healthMetricService.AddHealthMetric(HealthMetrics.DragDropScanningFiles.Errored);
                throw;
            }
            finally
            {
                RemoveDragDropScanningOverlay();
            }

            // This runs only after the overlay is gone. If no node is picked, the
            // TaskCanceledException from NodeIdFromPicker ends the drop before any paths are
            // enumerated.
            nodeId = await NodeIdFromPicker().ConfigureAwait(false);
            await EnumerateOneTimeBackup(paths, nodeId).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes the first value the cloud node picker emits, or null if it completes without one,
        /// and treats null or empty as the user cancelling.
        /// </summary>
        private async Task<string> NodeIdFromPicker()
        {
            var selectedNode = await _cloudNodeProvider.PickNode()
                .FirstOrDefaultAsync();

            var nodeId = selectedNode;

            if (string.IsNullOrEmpty(nodeId))
            {
                throw new TaskCanceledException("No node was selected from the picker.");
            }

            return nodeId;
        }
    }
}
