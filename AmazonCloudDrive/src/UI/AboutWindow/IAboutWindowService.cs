namespace Amazon.CloudDrive.UI.AboutWindow
{
    /// <summary>
    /// The about window (version, legal links, send logs).
    /// </summary>
    public interface IAboutWindowService : IWindowService
    {
    }
}
