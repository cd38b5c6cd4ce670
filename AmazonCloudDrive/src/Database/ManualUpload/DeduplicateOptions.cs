using System;
using Amazon.CloudDrive.Services.CloudDrive.Model;
namespace Amazon.CloudDrive.Database.ManualUpload;

/// <summary>
/// These need to be unique, do not change the values here without updating DatabaseContext scripts
/// </summary>
[Flags]
public enum DeduplicateOptions
{
    /// <summary>
    /// Uses the same bit values as ContentFilter, Photos = 2 and Videos = 4.
    /// </summary>
    None = 0,
    Photos = 1 << 1,
    Videos = 1 << 2,
    PhotosAndVideos = Photos | Videos
}
