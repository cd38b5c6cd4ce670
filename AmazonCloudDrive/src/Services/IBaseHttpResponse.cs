using System.Net;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services;

/// <summary>
/// Common fields of an HTTP response; most of them can be null.
/// </summary>
public interface IBaseHttpResponse
{
    // using getters/setters to have the same behavior whether backed by a field or an auto-property
    [CanBeNull]
    string RequestMethod { get; set; }
    [CanBeNull]
    string RequestUrl { get; set; }
    [CanBeNull]
    string Error { get; set; }
    [CanBeNull]
    string ErrorDetails { get; set; }
    [CanBeNull]
    string ErrorType { get; set; }
    /// <summary>
    /// Read-only, presumably derived from StatusCode.
    /// </summary>
    bool IsSuccessStatusCode { get; }
    HttpStatusCode StatusCode { get; set; }
    [CanBeNull]
    string AmazonRequestId { get; set; }  // type string for flexibility
    [CanBeNull]
    string ETag { get; set; }
}
