/*
 * Serializable snapshot of user-level settings and notification state for a diagnostics report,
 * with JSON names fixed by attributes.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.Events;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Diagnostics.Xray.models
{
    public class CustomerSettingsReportModel
    {
        /// <summary>
        /// Read-only and constant, so every serialized instance carries snippetName "userSettings"
        /// to label its section of the report.
        /// </summary>
        [JsonProperty("snippetName")]
        public string Name => "userSettings";

        [JsonProperty("appMode")] public AppMode AppMode { get; set; }

        [JsonProperty("excludeNewCloudFolders")]
        public bool ExcludeNewCloudFolders { get; set; }

        [JsonProperty("isGetChangesInStuckState")]
        public bool IsGetChangesInStuckState { get; set; }

        [JsonProperty("satisfiedConditonalEventHandlers")]
        public IDictionary<ConditionalEventHandlerKey, DateTimeOffset> SatisfiedConditonalEventHandlers { get; set; }

        [JsonProperty("lastShownOverQuotaNotificationTime")]
        public DateTimeOffset? LastShownOverQuotaNotificationTime { get; set; }
    }
}
