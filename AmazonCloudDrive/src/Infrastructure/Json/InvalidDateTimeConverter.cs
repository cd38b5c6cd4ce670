/*
 * Reads and writes JSON dates in ISO format, where the base converter does the parsing. When
 * reading, a FormatException from the base parse becomes null, so an unparsable date leaves the
 * property empty instead of stopping the whole deserialization. Only nullable DateTimeOffset
 * targets are accepted.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;
using NullGuard;

namespace Amazon.CloudDrive.Infrastructure.Json
{
    public class InvalidDateTimeConverter : Newtonsoft.Json.Converters.IsoDateTimeConverter
    {
        public InvalidDateTimeConverter()
        {
            // Writes millisecond precision with the offset, e.g. 2020-01-02T03:04:05.678+00:00.
            DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffK";
        }

        [CanBeNull]
        public override object ReadJson(JsonReader reader, Type objectType, [CanBeNull] object existingValue, JsonSerializer serializer)
        {
            if (reader == null) {
                throw new ArgumentNullException(nameof(reader));
            }

            if (objectType == null) {
                throw new ArgumentNullException(nameof(objectType));
            }

            if (serializer == null) {
                throw new ArgumentNullException(nameof(serializer));
            }

            // Any other target type is rejected, including non-nullable DateTimeOffset, because
            // returning null would not fit it.
            if (objectType != typeof(DateTimeOffset?)) {
                throw new NotSupportedException($"{objectType} is not supported by the {GetType().Name}.");
            }
                
            try {
                return base.ReadJson(reader, objectType, existingValue, serializer);
            } catch (FormatException) {
                return null;
            }
        }
    }
}
