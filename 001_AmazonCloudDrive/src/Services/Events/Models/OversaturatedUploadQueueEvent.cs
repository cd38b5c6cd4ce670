using System.Diagnostics.CodeAnalysis;

using Amazon.CloudDrive.Services.Backup;

namespace Amazon.CloudDrive.Services.Events.Models
{
    /// <summary>
    /// Signal-only event with no payload.
    /// </summary>
    public sealed class OversaturatedUploadQueueEvent : ICloudDriveEvent
    {
    }
}
