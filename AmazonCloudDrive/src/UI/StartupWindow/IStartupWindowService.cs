namespace Amazon.CloudDrive.UI.StartupWindow
{
    /// <summary>
    /// The window shown while the app starts.
    /// </summary>
    public interface IStartupWindowService : IWindowService
    {
        /// <summary>
        /// Called once the app's UI is ready: ends the startup window.
        /// </summary>
        System.Threading.Tasks.Task FinishStartup();
    }
}
