/*
 * Shows the sync setup page during onboarding and records how long the user stayed on it. The task
 * runs only when the startup context is enabling sync. It preselects the sync toggle, then awaits
 * the view model's Show task, where a false result means the user exited without completing.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.Workflow;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Amazon.CloudDrive.UI.OnboardingWindow.OnboardingWorkflowTasks;

public class SyncSetupTask : WorkflowTask
{
    private readonly IOnboardingInfo _onboardingInfo;
    private readonly OnboardingViewModel _onboardingViewModel;

    [ExcludeFromCodeCoverage]
    public SyncSetupTask([NotNull] IOnboardingInfo onboardingInfo, [NotNull] OnboardingViewModel onboardingViewModel)
    {
        if (onboardingInfo == null) throw new ArgumentNullException(nameof(onboardingInfo));
        if (onboardingViewModel == null) throw new ArgumentNullException(nameof(onboardingViewModel));
        _onboardingInfo = onboardingInfo;
        _onboardingViewModel = onboardingViewModel;
    }

    protected override async Task<bool> InternalRun(StartupContext args)
    {
        var stopwatch = Stopwatch.StartNew();
        // The toggle is preselected when a sync folder already exists or sync is being requested.
        // If this changes the value, the view model's subscription updates its AppMode Sync flag.
        _onboardingViewModel.SyncPage.IsSyncEnabled = _onboardingInfo.IsSyncConfigured || args.EnablingSync;
        var result = await _onboardingViewModel.Show(OnboardingState.SetupSync).ConfigureAwait(false);
        // An abandoned page records both the abandonment and the dwell time before calling Exit,
        // and then returns false to the workflow.
        if(!result)
        {
            stopwatch.Stop();
            App.AddBusinessMetric(BusinessMetrics.OnboardingAbandoned, 1, eventTag: "sync");
            App.AddBusinessMetric(BusinessMetrics.OnboardingSyncDwellTime, stopwatch.ElapsedMilliseconds, eventTag: "sync");
            OnboardingExtensions.Exit();
            return false;
        }
        stopwatch.Stop();
        // A completed page records only the dwell time.
        App.AddBusinessMetric(BusinessMetrics.OnboardingSyncDwellTime, stopwatch.ElapsedMilliseconds, eventTag: "sync");
        return true;
    }

    [ExcludeFromCodeCoverage]
    public override bool ShouldRun([NotNull] StartupContext args)
    {
        if (args == null) throw new ArgumentNullException(nameof(args));
        // This task runs only when the startup context is enabling sync.
        return args.EnablingSync;
    }
}
