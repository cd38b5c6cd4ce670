using System.Diagnostics.CodeAnalysis;

using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.Licensing;

namespace Amazon.CloudDrive.Services.Events.Models
{
    /// <summary>
    /// Signal-only event with no payload.
    /// </summary>
    public class TrialExpiredEvent : ICloudDriveEvent
    {
    }
}
