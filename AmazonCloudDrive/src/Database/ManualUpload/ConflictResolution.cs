using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.CloudDrive.Services.CloudDrive.Model;
namespace Amazon.CloudDrive.Database.ManualUpload;

/// <summary>
/// These need to be unique, do not change the values here without updating DatabaseContext scripts
/// </summary>
[Dimension(MetricType.String)]
public enum ConflictResolution
{
    None = 0,
    /// <summary>
    /// Treated as a "Skip" for the user
    /// </summary>
    Ignore,
    SaveAsNew,
    Replace
}
