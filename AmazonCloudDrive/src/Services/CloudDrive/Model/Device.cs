/*
 * Holds one device record: an OS version history of strings mapped to timestamps, creation and
 * last-modified times, and class, friendly name, platform, id and status strings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class Device
    {
        public Dictionary<string, DateTimeOffset> osVersionHistory { get; set; }

        public DateTimeOffset lastModifiedTime { get; set; }

        public DateTimeOffset creationTime { get; set; }

        public string deviceClass { get; set; }

        public string deviceFriendlyName { get; set; }

        public string devicePlatform { get; set; }

        public string deviceId { get; set; }

        public string deviceStatus { get; set; }
    }
}
