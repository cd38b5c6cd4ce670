/*
 * Event with a settable upload destination string that is not checked and may be null.
 */
namespace Amazon.CloudDrive.Services.Events.Models
{
    public class MediaImportStartEvent : ICloudDriveEvent
    {
        public string UploadDestination { get; set; }
    }
}
