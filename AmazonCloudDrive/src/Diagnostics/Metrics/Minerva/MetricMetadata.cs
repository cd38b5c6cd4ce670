/*
 * One record type describes both metrics and dimensions, with IsDimension telling them apart.
 * MetadataConverter fills it from attributes.
 */
using System;
using System.Collections.Generic;
using Amazon.Minerva.Api;

namespace Amazon.CloudDrive.Diagnostics.Metrics.Minerva
{
	public class MetricMetadata : IMetricMetadata
	{
		public Enum Key { get; set; }

		public string Name { get; set; }

		public bool IsDimension { get; set; }

		public MetricType Type { get; set; }

		public string SchemaId { get; set; }

		public string GroupId { get; set; }

		public double SamplingRate { get; set; }

		/// <summary>
		/// Keyed by dimension name, with one entry per dimension.
		/// </summary>
		public IDictionary<string, IMetricMetadata> AllowedDimensions { get; set; }

		public AggregationType AggregationType { get; set; }

		public long AggregationSeconds { get; set; }

		public string[] AllowedValues { get; set; }

		public Predefined[] PredefinedKeys { get; set; }
	}
}
