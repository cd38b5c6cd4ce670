namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// How far a transfer has come, as reported to a progress listener.
    /// </summary>
    public class TransferProgress
    {
        public long BytesTransferred { get; set; }

        public long? TotalBytes { get; set; }
    }
}
