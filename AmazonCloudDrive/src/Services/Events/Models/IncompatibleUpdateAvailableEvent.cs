/*
 * Event carrying update settings together with the reason an available update is incompatible.
 * Settings must be non-null and both properties are read-only after construction; Reason is stored
 * exactly as given.
 */
using System;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class IncompatibleUpdateAvailableEvent : ICloudDriveEvent
    {
        public IncompatibleUpdateAvailableEvent(IUpdateSettings settings, CloudDrive.IncompatibilityReason reason)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            this.Settings = settings;
            Reason = reason;
        }

        public IUpdateSettings Settings { get; }

        public CloudDrive.IncompatibilityReason Reason { get; }
    }
}
