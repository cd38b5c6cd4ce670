/*
 * Empty event; it carries no data, so subscribers react to its type alone.
 */
using System.Diagnostics.CodeAnalysis;


namespace Amazon.CloudDrive.Services.Events.Models
{
    public sealed class OversaturatedUploadQueueEvent : ICloudDriveEvent
    {
    }
}
