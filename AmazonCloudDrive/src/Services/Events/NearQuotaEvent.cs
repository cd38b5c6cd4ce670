namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Published by the account refresh when the account is almost out of storage.
    /// </summary>
    public class NearQuotaEvent : ICloudDriveEvent
    {
    }
}
