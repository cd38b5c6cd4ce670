/*
 * Treats only Sum and Average as aggregated; every other value gives false.
 */
namespace Amazon.CloudDrive.Diagnostics.Metrics.Minerva
{
	public static class AggregationTypeExtensions
	{
		public static bool IsAggregatedType(this AggregationType type)
		{
			return type == AggregationType.Sum || type == AggregationType.Average;
		}
	}
}
