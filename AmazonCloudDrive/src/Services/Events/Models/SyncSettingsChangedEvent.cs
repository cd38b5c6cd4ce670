/*
 * Empty event; it carries no data, so only its type matters to handlers.
 */
using System.Diagnostics.CodeAnalysis;

using Amazon.CloudDrive.Services.Schedules;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class SyncSettingsChangedEvent : ICloudDriveEvent
    {
    }
}
