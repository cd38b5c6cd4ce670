/*
 * Aggregation categories, each tagged with its lowercase QueryValue string.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model;

public enum AggregationCategory
{
    [QueryValue("none")]
    None,
    [QueryValue("location")]
    Location,
    [QueryValue("time")]
    Time,
    [QueryValue("things")]
    Things
}
