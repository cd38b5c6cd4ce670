using JetBrains.Annotations;

using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// Event created by applications using the SDK where the user has intended to trigger this behavior.
    /// </summary>
    public abstract class UserIntentEvent : ICloudDriveEvent
    {
        protected UserIntentEvent()
        {
        }
    }
}
