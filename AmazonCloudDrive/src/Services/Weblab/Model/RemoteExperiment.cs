/*
 * Describes how a remote experiment splits between control and two treatments, and reads it from
 * JSON through a custom converter. A null token yields the all-control default. Any error while
 * reading the three fields also yields that default, and a completed read records a success or
 * failure health metric.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.Weblab.Model
{
    [JsonConverter(typeof(RemoteExperimentJsonConverter))]
    public class RemoteExperiment
    {
        public RemoteExperiment()
        {
            // The default split puts 100 in control and 0 in both treatments.
            TreatmentControl = 100;
            TreatmentT1 = 0;
            TreatmentT2 = 0;
        }

        public double TreatmentControl { get; set; }
        public double TreatmentT1 { get; set; }
        public double TreatmentT2 { get; set; }
    }

    public class RemoteExperimentJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            if (objectType == null) throw new ArgumentNullException(nameof(objectType));

            // Matches the exact type only, so a subclass of RemoteExperiment is not handled by
            // this converter.
            return objectType == typeof(RemoteExperiment);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (writer == null) throw new ArgumentNullException(nameof(writer));
            if (value == null) throw new ArgumentNullException(nameof(value));
            if (serializer == null) throw new ArgumentNullException(nameof(serializer));

            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, [CanBeNull] object existingValue, JsonSerializer serializer)
        {
            if (reader == null) throw new ArgumentNullException(nameof(reader));
            if (objectType == null) throw new ArgumentNullException(nameof(objectType));
            if (serializer == null) throw new ArgumentNullException(nameof(serializer));

            // A JSON null gets the default split without recording any metric.
            if (reader.TokenType == JsonToken.Null) return new RemoteExperiment();

            // JObject.Load sits outside the try, so a token that is not an object throws to the
            // caller instead of producing the default.
            var jsonObject = JObject.Load(reader);
            try
            {
                // The keys are camelCase, unlike the property names. A missing key gives null from
                // the indexer, and ToObject on it throws, which the catch turns into the default.
                var treatmentControl = jsonObject["treatmentControl"].ToObject<double>();
                var treatmentT1 = jsonObject["treatmentT1"].ToObject<double>();
                var treatmentT2 = jsonObject["treatmentT2"].ToObject<double>();
                var remoteExperiment = new RemoteExperiment
                {
                    TreatmentControl = treatmentControl,
                    TreatmentT1 = treatmentT1,
                    TreatmentT2 = treatmentT2
                };

                App.AddHealthMetricWithPivot(HealthMetrics.RemoteConfigReliability.ReadRemoteExperimentOK, Pivots.Reliability.Success, 1);

                return remoteExperiment;
            }
            catch (Exception)
            {
                App.AddHealthMetricWithPivot(HealthMetrics.RemoteConfigReliability.ReadRemoteExperimentOK, Pivots.Reliability.Failure, 1);

                return new RemoteExperiment();
            }
        }
    }
}
