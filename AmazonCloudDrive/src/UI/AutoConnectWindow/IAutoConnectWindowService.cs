using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.UI.AutoConnectWindow
{
    /// <summary>
    /// The window offered when an external drive or card is connected.
    /// </summary>
    public interface IAutoConnectWindowService : IAsyncWindowService<DriveDetails>
    {
    }
}
