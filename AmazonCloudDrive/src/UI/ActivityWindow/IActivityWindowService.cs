namespace Amazon.CloudDrive.UI.ActivityWindow
{
    /// <summary>
    /// The activity window.
    /// </summary>
    public interface IActivityWindowService : IWindowService
    {
    }
}
