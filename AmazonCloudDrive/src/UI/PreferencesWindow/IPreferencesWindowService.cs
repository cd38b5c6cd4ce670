namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    /// <summary>
    /// The preferences window; its dialogs confirm sign-out and settings changes.
    /// </summary>
    public interface IPreferencesWindowService : IWindowService
    {
    }
}
