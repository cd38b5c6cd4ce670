namespace Amazon.CloudDrive.Services.ManualUpload
{
    /// <summary>
    /// Empty marker interface for manual upload contexts.
    /// </summary>
    public interface IManualUploadContext
    {
    }
}
