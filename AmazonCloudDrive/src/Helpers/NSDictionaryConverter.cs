/*
 * A Json.NET converter that serializes NSDictionary one way only; reading always fails. Each entry
 * becomes a JSON property named by the key's ToString, with a string value taken from the value's
 * ToString. When an entry throws, a property named after the exception type, holding its message,
 * is written in its place, so one bad entry does not abort the object.
 */
using System;
using Foundation;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Helpers;

public class NSDictionaryConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        if (objectType == null) throw new ArgumentNullException(nameof(objectType));
        return objectType == typeof(NSDictionary);
    }

    public override object ReadJson(JsonReader reader, Type? objectType, object? existingValue, JsonSerializer serializer)
    {

        // Either way reading fails: a null argument raises ArgumentNullException, and otherwise
        // NotSupportedException is thrown.
        if (reader == null) throw new ArgumentNullException((nameof(reader)));
        if (objectType == null) throw new ArgumentNullException((nameof(objectType)));
        if (existingValue == null) throw new ArgumentNullException((nameof(existingValue)));
        if (serializer == null) throw new ArgumentNullException((nameof(serializer)));

        throw new NotSupportedException();
    }
    
    public override void WriteJson(JsonWriter? writer, object value, JsonSerializer? serializer)
    {
        if (writer == null) throw new ArgumentNullException(nameof(writer));
        if (value == null) throw new ArgumentNullException(nameof(value));
        if (serializer == null) throw new ArgumentNullException(nameof(serializer));

        // Values that are not an NSDictionary return without writing anything.
        var dict = value as NSDictionary;
        if (dict == null)
            return;

        writer.WriteStartObject();
        foreach (var key in dict.Keys)
        {
            try
            {
                var val = dict[key];
                // The second argument asks Json.NET to escape the key text.
                writer.WritePropertyName(key.ToString(), true);

                WriteValueNSObjectToObject(writer, val);
            }
            catch (Exception ex)
            {
                // Example: an InvalidCastException produces a property named "Exception
                // InvalidCastException" whose value is the exception message.
                writer.WritePropertyName("Exception " + ex.GetType().Name);
                writer.WriteValue(ex.Message);
            }
        }
        writer.WriteEndObject();
    }
    
    /// <summary>
    /// Writes the object's ToString text as a JSON string, so numbers and nested dictionaries
    /// appear as their description strings rather than as typed JSON.
    /// </summary>
    private void WriteValueNSObjectToObject(JsonWriter? writer, NSObject obj)
    {
        if (obj == null)
        {
            writer?.WriteNull();
        }
        var text = obj.ToString();
        writer?.WriteValue(text);
    }
}
