using System;

using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.Minerva.Api;

namespace Amazon.CloudDrive.Database.ManualUpload;

/// <summary>
/// These need to be unique, do not change the values here without updating DatabaseContext scripts
/// </summary>
[Flags]
[Predefined( Predefined.Active, Predefined.ActiveDevice )]
public enum ContentFilter
{
    /// <summary>
    /// Flag values start at bit 1, so Photos = 2, Videos = 4, Other = 8, and Everything = 14.
    /// </summary>
    [MinervaMetric("METRIC_GROUP_ID", "METRIC_SCHEMA_ID")]
    None = 0,
    [MinervaMetric("METRIC_GROUP_ID", "METRIC_SCHEMA_ID")]
    Photos = 1 << 1,
    [MinervaMetric("METRIC_GROUP_ID", "METRIC_SCHEMA_ID")]
    Videos = 1 << 2,
    [MinervaMetric("METRIC_GROUP_ID", "METRIC_SCHEMA_ID")]
    Other = 1 << 3,
    [MinervaMetric("METRIC_GROUP_ID", "METRIC_SCHEMA_ID")]
    PhotosAndVideo = Photos | Videos,
    [MinervaMetric("METRIC_GROUP_ID", "METRIC_SCHEMA_ID")]
    Everything = Photos | Videos | Other,
}
