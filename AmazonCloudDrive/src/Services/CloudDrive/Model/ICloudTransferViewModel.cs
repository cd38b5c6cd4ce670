namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    /// <summary>
    /// View model of a transfer chosen against the cloud (the pickers of a download).
    /// </summary>
    public interface ICloudTransferViewModel
    {
    }
}
