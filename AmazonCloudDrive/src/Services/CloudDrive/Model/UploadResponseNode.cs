/*
 * Extends Node with an upload reply's message, errorCode and errorDetails, so a conflicting node
 * id can be read through IUploadConflictNode.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class UploadResponseNode : Node, IUploadConflictNode
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty("errorDetails")]
        [CanBeNull]
        public ConflictInfo Info { get; set; }

        /// <summary>
        /// Prefers nodeId, then the first entry of conflictNodeIds. Gives null when errorDetails is
        /// missing, or when both ids are missing or the list is empty.
        /// </summary>
        public string ConflictNodeId => Info?.NodeId ?? Info?.NodeIdList?.FirstOrDefault();
    }

    [ExcludeFromCodeCoverage]
    public class ConflictInfo
    {
        [JsonProperty("nodeId")]
        public string NodeId { get; set; }

        [JsonProperty("conflictNodeIds")]
        public List<string> NodeIdList { get; set; }
    }
}
