namespace Amazon.CloudDrive.UI.FtueWindow
{
    /// <summary>
    /// The first-run window, opened from a given source.
    /// </summary>
    public interface IFtueWindowService : IAsyncWindowService<FtueWindowSource>
    {
    }
}
