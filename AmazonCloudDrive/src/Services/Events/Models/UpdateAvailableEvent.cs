/*
 * Event pairing required update settings with the AutoUpdateAfter span; the span is stored
 * unchecked, so zero or negative values pass through as given.
 */
using System;

using Amazon.CloudDrive.Infrastructure;

using Microsoft.Win32;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class UpdateAvailableEvent : ICloudDriveEvent
    {
        public UpdateAvailableEvent(
            IUpdateSettings settings,
            TimeSpan autoAutoUpdateAfter)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            AutoUpdateAfter = autoAutoUpdateAfter;
        }

        public IUpdateSettings Settings { get; }
        public TimeSpan AutoUpdateAfter { get; }
    }
}
