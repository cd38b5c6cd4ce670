/*
 * Rebuilds a StoriesNotification from JSON with Json.NET; writing is not supported. Reading loads
 * the object and requires a non-empty storyInfos array. It then passes those stories, the optional
 * expiration and the id to the list constructor. IsNew is not read, so the result starts with the
 * base constructor's true.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Amazon.CloudDrive.Services.Photos.Model;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.Story
{
    public sealed class StoriesNotificationJsonConverter : JsonConverter
    {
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

            // A JSON null yields null rather than a notification.
            if (reader.TokenType == JsonToken.Null)
                return null;

            var obj = JObject.Load(reader);
            var storyInfosToken = obj["storyInfos"];
            // A missing storyInfos property, a null value or an empty array all give null, so
            // callers must be ready for null.
            if (storyInfosToken == null)
                return null;

            var storyInfos = storyInfosToken.ToObject<System.Collections.Generic.List<StoryInfo>>();
            if (storyInfos == null || !storyInfos.Any())
                return null;

            // The null-conditional covers a missing expiration property, and an explicit null
            // converts to a null DateTimeOffset?.
            var expiration = obj["expiration"]?.ToObject<DateTimeOffset?>();
            // Unlike expiration, id is read without a guard, so the property must be present. A
            // JSON null id makes the base constructor generate a fresh Guid.
            var id = obj["id"].ToObject<string>();

            return new StoriesNotification(storyInfos, expiration, id);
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

        public override bool CanConvert([NotNull] Type objectType)
        {
            if (objectType == null)
                throw new ArgumentNullException(nameof(objectType));

            // Only the exact type matches, not subclasses.
            return objectType == typeof(StoriesNotification);
        }

        public override bool CanWrite => false;

        public override bool CanRead => true;
    }
}
