namespace Amazon.CloudDrive.Services.Events.Models
{
    /// <summary>
    /// Marker of the events asking a transfer database to retry its errored records.
    /// </summary>
    public interface ITransferDatabaseRetryErroredRecordsEvent : ICloudDriveEvent
    {
    }
}
