/*
 * In sync mode, when folders were cold-booted during startup, waits for that cold boot to finish
 * and then excludes cloud folders in the root from selective sync.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.FilesSync;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Mode = AppMode.Sync)]
    public class ExcludeCloudFoldersInRootTask : StartupTask
    {
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly IFolderColdBootInfo _folderColdBootInfo;

        public ExcludeCloudFoldersInRootTask(ISelectiveSyncService selectiveSyncService,
                                             IFolderColdBootInfo folderColdBootInfo)
        {
            Guard.NotNull(selectiveSyncService, nameof(selectiveSyncService));
            Guard.NotNull(folderColdBootInfo, nameof(folderColdBootInfo));

            _selectiveSyncService = selectiveSyncService;
            _folderColdBootInfo = folderColdBootInfo;
        }

        protected override async Task InternalRun(StartupContext args)
        {
            // There is nothing to exclude when no folder cold boot took place in this startup.
            if (!args.DidColdBootFolders) return;

            // The exclusion must come after cold boot completes; if cold boot is already done, the
            // exclusion runs at once.
            if (_folderColdBootInfo.IsColdBooting) await _folderColdBootInfo.ColdBootingFinished.ConfigureAwait(false);
            _selectiveSyncService.ExcludeCloudFoldersInRoot();
        }
    }
}
