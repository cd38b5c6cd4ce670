/*
 * Search scope, customer or family, with AggregationContext's query strings.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model;

public enum SearchContext
{
    [QueryValue("customer")]
    Customer,
    [QueryValue("family")]
    Family
}
