/*
 * Base for request bodies that carry a node's metadata. Newtonsoft writes each property under its
 * lowercase JSON name, and every subclass must supply the fixed kind value.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Services.CloudDrive;

[ExcludeFromCodeCoverage]
public abstract class CloudDriveMetadata : CloudDriveRequest
{
    [JsonProperty("kind")]
    public abstract string Kind { get; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("labels")]
    public List<string> Labels { get; set; }

    [JsonProperty("parents")]
    public List<string> Parents { get; set; }

    /// <summary>
    /// Free-form JSON object, so arbitrary nested properties pass through without a typed model.
    /// </summary>
    [JsonProperty("properties")]
    public JObject Properties { get; set; }

    [JsonProperty("restricted")]
    public bool? Restricted { get; set; }

    [JsonProperty("clientProperties")]
    public ClientProperties ClientProperties { get; set; }
}
