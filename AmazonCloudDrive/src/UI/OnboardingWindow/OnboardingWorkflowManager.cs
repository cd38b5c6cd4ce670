/*
 * Supplies onboarding workflow tasks in a fixed order, one type per GetNextTask call, and decides
 * whether the onboarding workflow should run at startup at all.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI.OnboardingWindow.OnboardingWorkflowTasks;
using Amazon.CloudDrive.Workflow;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.OnboardingWindow;

public class OnboardingWorkflowManager : WorkflowManager
{
    private int _currentTaskIndex;
    private readonly IOnboardingInfo _onboardingInfo;
    private readonly IAppSettings _appSettings;
    /// <summary>
    /// The list is built anew on each access, so the order is fixed by this list alone.
    /// </summary>
    private static List<Type> Tasks =>
    [
        typeof(ShowOnboardingTask),
        typeof(SyncSetupTask),
        typeof(FinishOnboardingTask)
    ];

    public OnboardingWorkflowManager([NotNull] IOnboardingInfo onboardingInfo, [NotNull] IAppSettings appSettings)
    {
        if (onboardingInfo == null) throw new ArgumentNullException(nameof(onboardingInfo));
        if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
        _onboardingInfo = onboardingInfo;
        _appSettings = appSettings;
    }

    [CanBeNull]
    public override Type GetNextTask()
    {
        // Index 0 yields ShowOnboardingTask and moves the index to 1. After the third task the
        // index is 3, and every call returns null until ResetWorkflow sets it back to 0.
        if (_currentTaskIndex < 0 || _currentTaskIndex >= Tasks.Count)
            return null;
                
        return Tasks[_currentTaskIndex++];
    }

    public override void ResetWorkflow()
    {
        _currentTaskIndex = 0;
    }

    public override bool ShouldRun([NotNull] StartupContext args)
    {
        if(args == null) throw new ArgumentNullException(nameof(args));

        // The workflow runs when sync is being enabled without a valid sync folder, or when the
        // stored onboarding version is not the latest.
        if (args.EnablingSync && !_onboardingInfo.IsSyncConfigured)
            return true;

        if (!_onboardingInfo.IsOnboardingComplete)
            return true;

        return false;
    }
}
