/*
 * Opens the drive window on its sync screen at startup, but only for a signed-in customer who has
 * finished onboarding, on a reopen launch that asked for the sync status window. InternalShouldRun
 * tests those four conditions in order and returns false at the first one that fails. Only when
 * all four pass does it defer to the base check. InternalRun calls Show without waiting on it and
 * completes at once.
 */
using System;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.OnboardingWindow;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks;

[RunContext(Mode = AppMode.Sync, Frequency = RunFrequency.Always)]
public class ShowSyncStatusWindowStartupTask : StartupTask
{
    private readonly IAppStatus _appStatus;
    private readonly IDriveWindowService _driveWindowService;
    private readonly IOnboardingInfo _onboardingInfo;

    public ShowSyncStatusWindowStartupTask(IAppStatus appStatus, IDriveWindowService driveWindowService, IOnboardingInfo onboardingInfo)
    {
        _appStatus = appStatus ?? throw new ArgumentNullException(nameof(appStatus));
        _driveWindowService = driveWindowService ?? throw new ArgumentNullException(nameof(driveWindowService));
        _onboardingInfo = onboardingInfo ?? throw new ArgumentNullException(nameof(onboardingInfo));
    }

    protected override Task InternalRun(StartupContext args)
    {
        var driveWindowParams = new DriveWindowParams
        {
            InitialScreen = Screen.Sync, 
            LaunchSource = DriveWindowLaunchSource.Unknown
        };

        _driveWindowService.Show(driveWindowParams);
        return Task.CompletedTask;
    }

    protected override Task<bool> InternalShouldRun(StartupContext args)
    {
        if (!_appStatus.IsCustomerSignedIn) 
            return Task.FromResult(false);

        if (!_onboardingInfo.IsOnboardingComplete)
            return Task.FromResult(false);

        if (!args.Reopen) 
            return Task.FromResult(false);

        // ShowSyncStatusWindow comes from the --sync-status-window flag parsed by StartupContext.
        if (!args.ShowSyncStatusWindow)
            return Task.FromResult(false);

        // The base check evaluates ShouldRunAtStartup on this type, which carries the RunContext
        // attribute above.
        return base.InternalShouldRun(args);
    }
}
