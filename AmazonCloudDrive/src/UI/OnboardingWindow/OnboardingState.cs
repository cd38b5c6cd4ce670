namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    /// <summary>
    /// The steps of onboarding: the education page, the sync set-up page, the set-up-complete
    /// page, then Completed once the flow is done.
    /// </summary>
    public enum OnboardingState
    {
        Education,
        SetupSync,
        SetupComplete,
        Completed
    }
}
