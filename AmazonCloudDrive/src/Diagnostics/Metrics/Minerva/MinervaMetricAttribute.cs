/*
 * Attribute on a metric enum field that MetadataConverter reads to build metric metadata; group
 * and schema ids are required.
 */
using System;

namespace Amazon.CloudDrive.Diagnostics.Metrics.Minerva
{
	[AttributeUsage(AttributeTargets.Field)]
	public class MinervaMetricAttribute : Attribute
	{
		public string GroupId;

		public string SchemaId;

		public MetricType Type;

		public object[] Dimensions;

		public Type[] DimensionTypes;

		public string Name;

		public double SamplingRate;

		public AggregationType AggregationType;

		public long AggregationSeconds;

		public MinervaMetricAttribute(string groupId, string schemaId, MetricType type = MetricType.Long)
		{
			if (groupId is null) throw new ArgumentNullException(nameof(groupId));
			if (schemaId is null) throw new ArgumentNullException(nameof(schemaId));

            // Empty arrays let MetadataConverter enumerate both lists without null checks.
            // Sampling rate defaults to 1 and type to Long.
            Dimensions = Array.Empty<object>();
            DimensionTypes = Array.Empty<Type>();

			SamplingRate = 1d;

			GroupId = groupId;
			SchemaId = schemaId;
			Type = type;
		}
	}
}
