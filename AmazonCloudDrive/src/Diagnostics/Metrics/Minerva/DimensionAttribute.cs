/*
 * Marks an enum type or enum field as a metric dimension. For a field, the name defaults to its
 * ToString and AllowedValues is used as given.
 */
using System;

namespace Amazon.CloudDrive.Diagnostics.Metrics.Minerva
{
	[AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field)]
	public class DimensionAttribute : Attribute
	{
		public MetricType Type;

		public string Name; // defaults to the enum name

        public string[] AllowedValues;

        public string[] Keys;

		public DimensionAttribute(MetricType type)
		{
			Type = type;
		}
    }
}
