using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Splat;

namespace Amazon.CloudDrive.Config;

/// <summary> Setup the <see cref="JsonConvert"/> settings and allow for proper DI in converters. </summary>
[ExcludeFromCodeCoverage]
public static class JsonConvertConfig
{
    /// <summary> The desired settings to use when serializing/deserializing date/time values. </summary>
    private static readonly JsonSerializerSettings _settings = new()
    {
        DateFormatHandling = DateFormatHandling.IsoDateFormat,                   // Generally what you want (see below)
        DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffK",                           // ISO 8601 compatible date/time string format
        DateParseHandling = DateParseHandling.DateTimeOffset,                    // Ensure timezone is included if present
        DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,               // Keep the existing timezone if possible
        ContractResolver = new CamelCasePropertyNamesContractResolver(),         // javascript -> camelcase
        MissingMemberHandling = MissingMemberHandling.Ignore,                    // ignore missing properties on deserialization
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,                    // ignore json reference loop issues (looking at you, Mono.Options)
        TypeNameHandling = TypeNameHandling.None,                                // don't auto detect the type (we serialize into a class, so this isn't needed)
    };

    /// <summary> Configure the default JSON settings. </summary>
    public static void Configure()
    {
        // Every JsonConvert call made without explicit settings gets this one shared instance, so
        // changing a property on it changes serialization everywhere.
        JsonConvert.DefaultSettings = () => _settings;
        // The same settings object is also registered as a Splat constant, so components resolving
        // JsonSerializerSettings see exactly what JsonConvert uses by default.
        DependencyResolverMixins.RegisterConstant(Locator.CurrentMutable, _settings, typeof(JsonSerializerSettings));
    }
}
