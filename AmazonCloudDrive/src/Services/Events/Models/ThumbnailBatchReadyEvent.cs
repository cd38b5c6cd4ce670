/*
 * Event without a payload; handlers act on its type alone.
 */
using Amazon.CloudDrive.Services.Photos;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class ThumbnailBatchReadyEvent : ICloudDriveEvent
    {
    }
}
