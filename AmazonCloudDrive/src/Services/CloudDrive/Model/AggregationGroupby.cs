/*
 * Time grouping units; None has no QueryValue, unlike Day, Month, Year.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model;

public enum AggregationGroupBy
{
    None,
    [QueryValue("day")]
    Day,
    [QueryValue("month")]
    Month,
    [QueryValue("year")]
    Year
}
