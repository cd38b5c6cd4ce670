/*
 * JSON-mapped weblab service reply: assignments keyed by weblab name, and invalid weblab names
 * that callers purge from their local cache.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.Weblab.Model
{
    [ExcludeFromCodeCoverage]
    public class GetWeblabAssignmentsResponse
    {
        [JsonProperty("Assignments")]
        public IDictionary<string, Assignment> Assignments { get; set; }

        [JsonProperty("InvalidWeblabs")]
        public IDictionary<string, string> InvalidWeblabs { get; set; }
    }
}
