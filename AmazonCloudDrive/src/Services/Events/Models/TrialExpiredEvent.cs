/*
 * Event without data; only its type carries meaning for subscribers.
 */
using System.Diagnostics.CodeAnalysis;

using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class TrialExpiredEvent : ICloudDriveEvent
    {
    }
}
