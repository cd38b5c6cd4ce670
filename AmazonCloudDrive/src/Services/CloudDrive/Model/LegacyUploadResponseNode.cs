/*
 * Extends Node with an upload reply's message, code and info fields, so a conflicting node can be
 * read through IUploadConflictNode.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class LegacyUploadResponseNode : Node, IUploadConflictNode
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("code")]
        public string ErrorCode { get; set; }

        [JsonProperty("info")]
        [CanBeNull]
        public LegacyConflictInfo Info { get; set; }

        /// <summary>
        /// Prefers the single nodeId, then the first entry of nodeIds. Yields null when Info is
        /// missing, when both ids are missing, or when nodeId is missing and the list is empty.
        /// </summary>
        public string ConflictNodeId => Info?.NodeId ?? Info?.NodeIdList?.FirstOrDefault();
    }

    [ExcludeFromCodeCoverage]
    public class LegacyConflictInfo
    {
        [JsonProperty("nodeId")]
        public string NodeId { get; set; }

        [JsonProperty("md5")]
        public string MD5 { get; set; }

        [JsonProperty("nodeIds")]
        public List<string> NodeIdList { get; set; }
    }
}
