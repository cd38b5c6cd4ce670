using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog.Events;

namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// Reads a closed business metric file (one JSON event a line, as the business metric sink
    /// writes it), sends its metrics to Sushi and deletes the file once all were sent.
    /// </summary>
    public class BusinessMetricUploader : ILogUploader
    {
        private readonly ISushiService _sushiService;

        public BusinessMetricUploader(ISushiService sushiService)
        {
            _sushiService = sushiService ?? throw new ArgumentNullException(nameof(sushiService));
        }

        public async Task<(bool success, HttpRequestMessage commandData, HttpResponseMessage result)> Upload(string fileToUpload)
        {
            if (fileToUpload == null) throw new ArgumentNullException(nameof(fileToUpload));
            if (!File.Exists(fileToUpload))
            {
                return (false, null, null);
            }

            var metrics = new List<BusinessMetricEvent>();
            foreach (var line in await File.ReadAllLinesAsync(fileToUpload).ConfigureAwait(false))
            {
                var metric = Parse(line);
                if (metric != null)
                {
                    metrics.Add(metric);
                }
            }

            var (success, _, _) = await _sushiService.SendMetricBatchesAsync(metrics).ConfigureAwait(false);
            if (success)
            {
                File.Delete(fileToUpload);
            }

            return (success, null, null);
        }

        /// <summary>
        /// A line that is not a JSON event is skipped; properties that are not metric fields are
        /// ignored.
        /// </summary>
        internal static BusinessMetricEvent Parse(string line)
        {
            if (string.IsNullOrWhiteSpace(line) || !line.TrimStart().StartsWith("{"))
            {
                return null;
            }

            JObject json;
            try
            {
                // Dates stay text, so field values come back as they were written.
                json = JObject.Load(new JsonTextReader(new StringReader(line)) { DateParseHandling = DateParseHandling.None });
            }
            catch (JsonException)
            {
                return null;
            }

            var fields = new Dictionary<BusinessMetricFields, object>();
            if (json["Properties"] is JObject properties)
            {
                foreach (var property in properties.Properties())
                {
                    if (Enum.TryParse(property.Name, out BusinessMetricFields field))
                    {
                        fields[field] = (property.Value as JValue)?.Value;
                    }
                }
            }

            if (!DateTimeOffset.TryParse(json.Value<string>("Timestamp"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var timestamp))
            {
                timestamp = DateTimeOffset.UtcNow;
            }

            Enum.TryParse(json.Value<string>("Level"), out LogEventLevel level);
            return new BusinessMetricEvent(timestamp, level, fields);
        }
    }
}
