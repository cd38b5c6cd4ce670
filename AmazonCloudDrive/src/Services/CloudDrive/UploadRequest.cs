/*
 * Mutable value type describing an upload. Properties tagged with QueryParameter carry their
 * query-string names, while NodeId, Method and the fixed resource version carry no tag. Being a
 * struct, assigning or passing it copies every property.
 */
using System.Net.Http;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.CloudDrive;

[PublicAPI]
public struct UploadRequest
{
    /// <summary>
    /// ResourceVersion always returns this constant, so it cannot be changed per request.
    /// </summary>
    private const string _resourceVersion = "v2";

    [QueryParameter("name")]
    public string? Name { get; set; }
    [QueryParameter("fileSize")]
    public long? FileSize { get; set; }
    [QueryParameter("contentDate")]
    public string? ContentDate { get; set; }
    [QueryParameter("conflictResolution")]
    public string? ConflictResolution { get; set; }
    [QueryParameter("suppress")]
    public string? Suppress { get; set; }
    [QueryParameter("kind")]
    public string? Kind { get; set; }
    [QueryParameter("subkind")]
    public string? SubKind { get; set; }
    [QueryParameter("assetType")]
    public string? AssetType { get; set; }
    [QueryParameter("addToFamilyArchive")]
    public string? AddToFamilyArchive { get; set; }
    [QueryParameter("isfavorite")]
    public string? IsFavorite { get; set; }
    [QueryParameter("isHidden")]
    public string? IsHidden { get; set; }
    [QueryParameter("parentNodeId")]
    public string? ParentNodeId { get; set; }
    /// <summary>
    /// Unlike ParentNodeId, this property has no QueryParameter attribute.
    /// </summary>
    public string? NodeId { get; set; }

    public string? ResourceVersion => _resourceVersion;
    public HttpMethod? Method { get; set; }

    /// <summary>
    /// Null properties, including Method, render as empty text in the interpolated summary.
    /// </summary>
    public override string ToString()
    {
        return $"{Method}, FileName: {Name}, NodeId:{NodeId}, parentNodeId: {ParentNodeId}";
    }
}
