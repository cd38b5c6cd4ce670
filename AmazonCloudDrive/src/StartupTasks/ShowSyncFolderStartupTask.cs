/*
 * Opens the sync folder at startup for signed-in, onboarded customers when the startup arguments
 * ask for it. InternalShouldRun applies those checks before deferring to the base rules.
 * InternalRun resolves the open command and the sync folder. It runs the command only when this
 * startup showed onboarding or came from the desktop with a valid folder.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.OnboardingWindow;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Mode = AppMode.Sync, Frequency = RunFrequency.Always)]
    public class ShowSyncFolderStartupTask : StartupTask
    {
        private readonly Mutable<OpenSyncFolderCommand> _openSyncFolderCommand;
        private readonly Mutable<IAppSyncFolder> _syncFolder;
        private readonly IAppStatus _appStatus;
        private readonly IOnboardingInfo _onboardingInfo;

        public ShowSyncFolderStartupTask(
            IAppStatus appStatus,
            Mutable<OpenSyncFolderCommand> openSyncFolderCommand,
            Mutable<IAppSyncFolder> syncFolder,
            IOnboardingInfo onboardingInfo)
        {
            _appStatus = appStatus ?? throw new System.ArgumentNullException(nameof(appStatus));
            _openSyncFolderCommand = openSyncFolderCommand ?? throw new System.ArgumentNullException(nameof(openSyncFolderCommand));
            _syncFolder = syncFolder ?? throw new System.ArgumentNullException(nameof(syncFolder));
            _onboardingInfo = onboardingInfo ?? throw new System.ArgumentNullException(nameof(onboardingInfo));
        }

        protected override Task InternalRun(StartupContext args)
        {
            var openSyncFolderCommand = _openSyncFolderCommand.TryInvoke();
            var syncFolder = _syncFolder.TryInvoke();
            // If either dependency cannot be resolved, the run ends without opening anything.
            if (openSyncFolderCommand == null || syncFolder == null)
            {
                return Task.FromResult(false);
            }

            // Example: a desktop launch with an existing, valid folder opens it. The same launch
            // with a missing folder does not, unless the onboarding window was shown during this
            // startup.
            var markerFilesDeleted = args.CustomerWasShownOnboardingWindow || (args.StartupSource == AppStartupFlags.Desktop && syncFolder.ExistsAndValid());

            if (markerFilesDeleted)
            {
                openSyncFolderCommand.Execute(null);
            }

            return Task.FromResult(true);
        }

        protected override Task<bool> InternalShouldRun(StartupContext args)
        {
            // We are deviating from the established activation patterns for drive window by not having the
            // application startup depend on the drive window in order to open the sync folder. We are instead
            // bypassing this and estimating user intent to open the sync folder with startup context arguments
            // that benefit speed.
            if (!_appStatus.IsCustomerSignedIn)
            {
                return Task.FromResult(false);
            }

            if (!_onboardingInfo.IsOnboardingComplete)
            {
                return Task.FromResult(false);
            }

            if (!args.ShowSyncFolder)
            {
                return Task.FromResult(false);
            }

            // Reached only when the customer is signed in, onboarding is complete and
            // ShowSyncFolder is set. The base class then makes the final decision.
            return base.InternalShouldRun(args);
        }
    }
}
