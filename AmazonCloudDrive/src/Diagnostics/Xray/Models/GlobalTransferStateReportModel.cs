/*
 * Pairs a caller-chosen snippet name with a global transfer state object for JSON serialization
 * into a diagnostics report; both are required and fixed at construction.
 */
using System;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Diagnostics.Xray.Models
{
    public sealed class GlobalTransferStateReportModel
    {
        public GlobalTransferStateReportModel(string name, IGlobalTransferState globalTransferState)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            GlobalTransferState = globalTransferState ?? throw new ArgumentNullException(nameof(globalTransferState));
        }

        [JsonProperty("snippetName")]
        public string Name { get; }

        public IGlobalTransferState GlobalTransferState { get; }
    }
}
