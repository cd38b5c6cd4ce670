/*
 * Reads a ThisDayNotification from JSON with Json.NET; writing is disabled. The info comes from a
 * nested thisDayInfo object or, when that is missing or null, from flat day, month, startYear,
 * endYear and photoMetadatas fields. An optional calendarViewInfo picks the constructor. The id,
 * expiration and isNew values are restored, with isNew copied after construction.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.Services.Photos.Model;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay
{
    public sealed class ThisDayNotificationJsonConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanRead => true;

        public override bool CanConvert([NotNull] Type objectType)
        {
            if (objectType == null)
                throw new ArgumentNullException(nameof(objectType));

            // Only the exact type matches, not subclasses.
            return objectType == typeof(ThisDayNotification);
        }

        public override void WriteJson(
            [NotNull] JsonWriter writer, 
            [NotNull] object value, 
            [NotNull] JsonSerializer serializer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            if (serializer == null)
                throw new ArgumentNullException(nameof(serializer));

            // CanWrite is false, so Json.NET does not call this when writing.
            throw new NotSupportedException();
        }

        [CanBeNull]
        public override object ReadJson(
            [NotNull] JsonReader reader, 
            [NotNull] Type objectType, 
            [CanBeNull] object existingValue, 
            [NotNull] JsonSerializer serializer)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));
            if (objectType == null)
                throw new ArgumentNullException(nameof(objectType));
            if (serializer == null)
                throw new ArgumentNullException(nameof(serializer));

            // A JSON null token gives null.
            if (reader.TokenType == JsonToken.Null)
                return null;

            var obj = JObject.Load(reader);

            ThisDayInfo resultInfo = null;
            var resultInfoToken = obj["thisDayInfo"];
            // Checking the token type as well as presence treats an explicit null like a missing
            // property, so both fall back to the flat fields.
            if (resultInfoToken != null && resultInfoToken.Type != JTokenType.Null)
            {
                resultInfo = resultInfoToken.ToObject<ThisDayInfo>();
            }
            else
            {
                // In the flat form, all five fields must be present because none is null-checked.
                // They are passed to ThisDayInfo in the order day, month, startYear, endYear,
                // photoMetadatas.
                var day = obj["day"].ToObject<int>();
                var month = obj["month"].ToObject<int>();
                var startYear = obj["startYear"].ToObject<int>();
                var endYear = obj["endYear"].ToObject<int>();
                var photoMetadatas = obj["photoMetadatas"].ToObject<List<PhotoNodeMetadata>>();
                resultInfo = new ThisDayInfo(day, month, startYear, endYear, photoMetadatas);
            }

            Dictionary <DateTimeOffset, ThisDayInfo > calendarViewInfo = null;
            var calendarViewInfoToken = obj["calendarViewInfo"];
            if (calendarViewInfoToken != null && calendarViewInfoToken.Type != JTokenType.Null)
            {
                // Dictionary keys are JSON property names, so each must parse as a DateTimeOffset.
                calendarViewInfo = calendarViewInfoToken.ToObject<Dictionary<DateTimeOffset, ThisDayInfo>>();
            }

            // The id and isNew properties must be present, while expiration may be absent.
            var id = obj["id"].ToObject<string>();
            var expiration = obj["expiration"]?.ToObject<DateTimeOffset?>();
            // Applied after construction because the base constructor always sets IsNew to true.
            var isNew = obj["isNew"].ToObject<bool>();

            ThisDayNotification notification;
            // A missing or null calendarViewInfo leads to the constructor that leaves
            // CalendarViewInfo null.
            if (calendarViewInfo != null)
            {
                notification = new ThisDayNotification(resultInfo, calendarViewInfo, expiration, id);
                notification.IsNew = isNew;
            }
            else
            {
                notification = new ThisDayNotification(resultInfo, expiration, id);
                notification.IsNew = isNew;
            }

            return notification;
        }
    }
}
