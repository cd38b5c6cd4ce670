/*
 * User intent event holding update settings, which must be non-null and cannot be replaced after
 * construction.
 */
using System;

using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.UI;

using Microsoft.Win32;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public sealed class UpdateAppEvent : UserIntentEvent
    {
        public UpdateAppEvent(IUpdateSettings settings)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public IUpdateSettings Settings { get; }
    }
}
