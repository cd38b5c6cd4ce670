/*
 * JSON-mapped rule naming a metric group, schema and metric, bound to camelCase keys through
 * JsonProperty.
 */
namespace Amazon.CloudDrive.Infrastructure
{
    using Newtonsoft.Json;

    public class DenyRule
    {
        [JsonProperty("metricGroupId")]
        public string MetricGroupId { get; set; }

        [JsonProperty("schemaId")]
        public string SchemaId { get; set; }

        [JsonProperty("metricName")]
        public string MetricName { get; set; }
    }
}
