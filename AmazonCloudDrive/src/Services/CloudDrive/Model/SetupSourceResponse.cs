/*
 * Holds the registered source returned by setup: its id, last-seen, modified and creation times, a
 * map from version string to time, the device and the application name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class SetupSourceResponse
    {
        public SetupSourceResponse()
        {
        }

        public string sourceId { get; set; }
        public DateTimeOffset lastSeenTime { get; set; }
        public DateTimeOffset lastModifiedTime { get; set; }
        public DateTimeOffset creationTime { get; set; }
        /// <summary>
        /// Keyed by version string, each entry mapping to a DateTimeOffset.
        /// </summary>
        public Dictionary<string, DateTimeOffset> sourceVersionHistory { get; set; }
        public Device device { get; set; }
        public string sourceApplicationName { get; set; }
    }
}
