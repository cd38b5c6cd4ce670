/*
 * Runs at every startup and does one of two things, depending on whether the app was launched with
 * a folder argument. On a normal launch it writes a folder context-menu verb whose command
 * relaunches this same executable with --folderToBackup set to the clicked folder. On a launch
 * from that verb it records a metric and hands the folder to the shared context-menu path
 * collection.
 */
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks
{
    public sealed class AddBackupFromWindowsContextMenuTask : StartupTask
    {
        private readonly IAppWindowsContext _appWindowsContext;
        private readonly IHealthMetricService _healthMetricsService;
        private readonly IContextMenuPaths _contextMenuPaths;

        /// <summary>
        /// The key sits under the current user's directory shell verbs, so the entry appears when
        /// right-clicking a folder.
        /// </summary>
        private const string AddBackupFolderKey = @"Software\Classes\directory\shell\amz_addBackup";
        /// <summary>
        /// The shell replaces %V with the selected folder's path, and that value comes back as
        /// args.FolderToBackup on the relaunch.
        /// </summary>
        private const string AddBackupArgs = "--folderToBackup=\"%V\"";

        public AddBackupFromWindowsContextMenuTask(IAppWindowsContext appWindowsContext, IContextMenuPaths contextMenuPaths, IHealthMetricService healthMetricService)
        {
            if (appWindowsContext == null)
                throw new System.ArgumentNullException ("appWindowsContext", "[NullGuard] appWindowsContext is null.");
            if (contextMenuPaths == null)
                throw new System.ArgumentNullException ("contextMenuPaths", "[NullGuard] contextMenuPaths is null.");
            if (healthMetricService == null)
                throw new System.ArgumentNullException ("healthMetricService", "[NullGuard] healthMetricService is null.");
            _appWindowsContext = appWindowsContext;
            _contextMenuPaths = contextMenuPaths;
            _healthMetricsService = healthMetricService;
        }

        /// <summary>
        /// Always true, so the registry entry is rewritten on every launch.
        /// </summary>
        protected override Task<bool> InternalShouldRun(StartupContext args) => Task.FromResult(true);

        protected override Task InternalRun(StartupContext args)
        {
            // An empty folder argument means an ordinary start rather than one from the menu, so
            // only the verb is registered.
            if (string.IsNullOrEmpty(args.FolderToBackup))
            {
                var appPath = System.Environment.ProcessPath;                
                // The executable path is quoted, so the shell reads a path containing spaces
                // as a single token.
                var backupArgs = $"\"{appPath}\" {AddBackupArgs}";
                var displayName = Strings.clouddrive_desktop_context_menu_upload;
            
                _appWindowsContext.CreateRegistryKeys(AddBackupFolderKey, displayName, backupArgs, appPath, false, "Single");
            }
            else
            {
                // One menu selection counts as one folder, and the path is queued for the backup
                // flow instead of being acted on here.
                _healthMetricsService.AddHealthMetric(HealthMetrics.ContextMenu.FoldersSelected, 1);
                _contextMenuPaths.AddPath(args.FolderToBackup);
            }

            return Task.FromResult(true);
        }
    }
}
