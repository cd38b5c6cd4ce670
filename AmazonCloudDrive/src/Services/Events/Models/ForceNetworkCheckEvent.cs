/*
 * Event carrying the URI for a network check; a null URI is rejected at construction.
 */
using System;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class ForceNetworkCheckEvent : ICloudDriveEvent
    {
        public ForceNetworkCheckEvent([NotNull] Uri uri)
        {
            RequestUri = uri ?? throw new ArgumentNullException(nameof(uri));
        }

        [NotNull]
        public Uri RequestUri { get; }
    }
}
