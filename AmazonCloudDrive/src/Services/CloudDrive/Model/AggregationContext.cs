/*
 * Aggregation scope, customer or family, each tagged with a QueryValue.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model;

public enum AggregationContext
{
    [QueryValue("customer")]
    Customer,
    [QueryValue("family")]
    Family
}
