// Stand-in for the maker's metrics client Amazon.Minerva (not to be had): one metric event of a schema, with its typed values.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Amazon.Minerva.Api
{
    public class MetricEvent
    {
        public MetricEvent(string groupId, string schemaId)
        {
            GroupId = groupId;
            SchemaId = schemaId;
        }

        [JsonProperty("groupId")]
        public string GroupId { get; }

        [JsonProperty("schemaId")]
        public string SchemaId { get; }

        [JsonProperty("timestamp")]
        public DateTimeOffset Timestamp { get; } = DateTimeOffset.UtcNow;

        [JsonProperty("values")]
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        [JsonProperty("predefined", ItemConverterType = typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public List<Predefined> PredefinedKeys { get; } = new List<Predefined>();

        public void AddLong(string key, long value) => Values[key] = value;

        public void AddDouble(string key, double value) => Values[key] = value;

        public void AddBoolean(string key, bool value) => Values[key] = value;

        public void AddTimestamp(string key, DateTimeOffset value) => Values[key] = value;

        public void AddString(string key, string value) => Values[key] = value;

        public void AddPredefined(Predefined key)
        {
            if (!PredefinedKeys.Contains(key))
                PredefinedKeys.Add(key);
        }
    }
}
