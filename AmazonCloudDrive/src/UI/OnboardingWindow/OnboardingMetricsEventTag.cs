namespace Amazon.CloudDrive.UI.OnboardingWindow;

/// <summary>
/// Event tags of the onboarding screen click metric: which button was clicked.
/// </summary>
public enum OnboardingMetricsEventTag
{
    Done,
    SyncSettings,
}
