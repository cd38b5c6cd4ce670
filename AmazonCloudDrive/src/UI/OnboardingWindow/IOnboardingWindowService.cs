namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    /// <summary>
    /// The onboarding window.
    /// </summary>
    public interface IOnboardingWindowService : IWindowService
    {
        /// <summary>
        /// Shows the window; the task completes when it closes.
        /// </summary>
        System.Threading.Tasks.Task<bool> ShowAsync();
    }
}
