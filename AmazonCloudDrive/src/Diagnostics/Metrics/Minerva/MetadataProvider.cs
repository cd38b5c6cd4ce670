/*
 * Holds metric metadata keyed by metric enum in a concurrent dictionary.
 */
using System;
using System.Collections.Concurrent;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Diagnostics.Metrics.Minerva
{
	public class MetadataProvider : IMetadataProvider
	{
		private readonly ConcurrentDictionary<Enum, IMetricMetadata> _metricMetadata;

		public MetadataProvider()
		{
			_metricMetadata = new ConcurrentDictionary<Enum, IMetricMetadata>();
		}

		public void RegisterMetric(IMetricMetadata metadata)
		{
			if (metadata is null) throw new ArgumentNullException(nameof(metadata));
			// TryAdd ignores a key that is already present, so the first registration wins.
			_metricMetadata.TryAdd(metadata.Key, metadata);
		}

		public bool TryGetMetadata(Enum metricEnum, [CanBeNull] out IMetricMetadata metadata)
		{
			if (metricEnum is null) throw new ArgumentNullException(nameof(metricEnum));
    
			// Gives false and null metadata when nothing is registered for the key.
			return _metricMetadata.TryGetValue(metricEnum, out metadata);
		}
	}
}
