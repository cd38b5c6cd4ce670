namespace Amazon.CloudDrive.UI.ReleaseNotesWindow
{
    /// <summary>
    /// The release notes window.
    /// </summary>
    public interface IReleaseNotesWindowService : IWindowService
    {
    }
}
