/*
 * Carries the JSON fields reset, checkpoint, nodes, end and statusCode of a changes reply, with
 * each node kept as an untyped JObject.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class GetChangesResponse
    {
        public GetChangesResponse()
        {
        }

        [JsonProperty("reset")]
        public bool Reset { get; set; }

        [JsonProperty("checkpoint")]
        public string Checkpoint { get; set; }

        [JsonProperty("nodes")]
        public virtual List<JObject> Nodes { get; set; }

        [JsonProperty("end")]
        public bool End { get; set; }

        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reads End || (200 &lt;= StatusCode &lt;
        /// 300). So End true passes whatever the code, End false with 204 passes, and End false
        /// with 0 fails.
        /// </summary>
        [JsonIgnore]
        public bool IsSuccessStatusCode => End || StatusCode >= 200 && StatusCode < 300;
    }
}
