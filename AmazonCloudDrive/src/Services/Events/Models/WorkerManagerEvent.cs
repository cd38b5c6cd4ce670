/*
 * Empty base event; subclasses such as CustomerPauseResumeEvent add their own payload.
 */
namespace Amazon.CloudDrive.Services.Events.Models
{
    public class WorkerManagerEvent : ICloudDriveEvent
    {
    }
}
