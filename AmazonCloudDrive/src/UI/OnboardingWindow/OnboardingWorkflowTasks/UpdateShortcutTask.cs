/*
 * Startup step that refreshes existing desktop shortcuts. For each of Backup and Sync, it acts
 * only when that flag is in the view model's AppMode and a matching .lnk file is already on the
 * desktop. In that case it recreates the shortcut and, if recreation fails, deletes it. One health
 * metric is added if either shortcut was handled.
 */
using System;
using Environment = System.Environment;
using System.IO;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.StartupTasks;
using Serilog;

namespace Amazon.CloudDrive.UI.OnboardingWindow.OnboardingWorkflowTasks
{
    public class UpdateShortcutTask : StartupTask
    {
        private readonly IFileSystem _fileSystem;
        private readonly OnboardingViewModel _onboardingViewModel;
        private readonly ILogger _logger;

        public UpdateShortcutTask(IFileSystem fileSystem,
                                  OnboardingViewModel onboardingViewModel,
                                  ILogger logger)
        {
            _fileSystem = fileSystem.ArgNotNull(nameof(fileSystem));
            _onboardingViewModel = onboardingViewModel.ArgNotNull(nameof(onboardingViewModel));
            _logger = logger.ArgNotNull(nameof(logger));
        }

        protected override Task InternalRun(StartupContext args)
        {
            var updated = false;

            var backupShortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Amazon Backup.lnk");
            // Missing shortcuts are never created here; only a shortcut file already on the
            // desktop is refreshed.
            if (_onboardingViewModel.AppMode.HasFlag(AppMode.Backup) && _fileSystem.Exists(backupShortcutPath))
            {
                _logger.Information($@"Updating desktop shortcut for {backupShortcutPath}");
                if (!_fileSystem.TryCreateShortcut("Amazon Backup",
                                                   "New shortcut for backup tab view",
                                                   "--source-desktop --show-status-window"))
                {
                    // Deletion takes the shortcut name, while the existence check uses the full
                    // desktop path, for example Desktop/Amazon Backup.lnk.
                    _fileSystem.DeleteShortcut("Amazon Backup");
                }
                // updated is set whether the recreation succeeded or the shortcut was deleted.
                updated = true;
            }

            var syncShortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Amazon Drive.lnk");
            if (_onboardingViewModel.AppMode.HasFlag(AppMode.Sync) && _fileSystem.Exists(syncShortcutPath))
            {
                _logger.Information($@"Updating desktop shortcut for {syncShortcutPath}");
                if (!_fileSystem.TryCreateShortcut("Amazon Drive",
                                                   "New shortcut for opening sync",
                                                   "--source-desktop --show-sync-folder"))
                {
                    _fileSystem.DeleteShortcut("Amazon Drive");
                }
                updated = true;
            }

            // The metric is added with the value 1 once per run, even when both shortcuts were
            // handled.
            if (updated)
            {
                App.AddHealthMetric(HealthMetrics.Startup.UpdateDesktopShortcut, 1);
            }

            // Task.FromResult(true) serves as an already completed Task for the base method's
            // signature.
            return Task.FromResult(true);
        }
    }
}
