namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    /// <summary>
    /// The customer's onboarding and sync set-up state.
    /// </summary>
    public interface IOnboardingInfo
    {
        bool IsOnboardingComplete { get; }
        bool IsSyncConfigured { get; }
        int LatestOnboardingVersion { get; }
    }
}
