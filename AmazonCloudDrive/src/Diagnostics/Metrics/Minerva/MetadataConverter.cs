/*
 * Builds metric metadata from the MinervaMetricAttribute on a metric enum value. It checks the
 * attribute's type, dimension types and aggregation settings, then fills in dimensions from
 * DimensionAttribute and predefined keys from PredefinedAttribute. All checks run before any
 * metadata is built, so a bad attribute throws ArgumentException rather than giving partial
 * metadata. A value without the attribute yields null.
 */
using System;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Diagnostics.Metrics.Minerva
{
	using Helpers;

	public class MetadataConverter : IMetadataConverter
	{
		[CanBeNull]
		public IMetricMetadata CreateMetadataFor(Enum metricEnum)
		{
			if (metricEnum is null) throw new ArgumentNullException(nameof(metricEnum));

			var metricAttribute = GetMetricAttributeForEnum(metricEnum);
			if (metricAttribute == null)
			{
				return null;
			}

			// Only Long and Double pass; the attribute defaults to Long.
			if (!HasNumericType(metricAttribute))
			{
				throw new ArgumentException($"Metric {GetValueName(metricEnum)} must have a numeric type (one of Long, Double)");
			}

			// Every DimensionTypes entry must be an enum type, and any offending type names are
			// listed in the message.
			var stringValueDimensionTypes = metricAttribute.DimensionTypes.Where(t => !t.IsEnum).ToArray();
			if (stringValueDimensionTypes.Any())
			{
				var dimensionTypeNames = string.Join(", ", stringValueDimensionTypes.Select(t => t.FullName));
				throw new ArgumentException($"The metric {GetValueName(metricEnum)} has non enum dimension types {dimensionTypeNames}");
			}

			ValidateAggregationConfiguration(metricAttribute);

			// When the attribute leaves Name null, it falls back to the enum type name plus the
			// value name.
			var metadata = new MetricMetadata
				{
					Key = metricEnum,

					GroupId = metricAttribute.GroupId,
					SchemaId = metricAttribute.SchemaId,
					Name = metricAttribute.Name ?? GetDefaultMetricName(metricEnum),
					Type = metricAttribute.Type,
					SamplingRate = metricAttribute.SamplingRate,
					AggregationType = metricAttribute.AggregationType,
					AggregationSeconds = metricAttribute.AggregationSeconds
				};

			AddDimensions(metadata, metricAttribute);
			AddPredefinedKeys(metadata, metricEnum);

			return metadata;
		}

		/// <summary>
		/// Either no aggregation at all (NotSpecified with zero seconds), or a positive window
		/// paired with Sum or Average; any other combination throws.
		/// </summary>
		private void ValidateAggregationConfiguration(MinervaMetricAttribute metricAttribute)
		{
			var aggregationSeconds = metricAttribute.AggregationSeconds;
			var aggregationType = metricAttribute.AggregationType;
			if (aggregationType == AggregationType.NotSpecified && aggregationSeconds == 0)
			{
				return;
			}

			// Also catches NotSpecified with a nonzero window, and a negative value such as -5.
			Require.IsGreaterThan(aggregationSeconds, 0L, nameof(metricAttribute.AggregationSeconds));

			// Only a positive window reaches this check. For example, 60 with NotSpecified throws,
			// while 60 with Sum passes. Zero with Sum already failed above.
			if (!aggregationType.IsAggregatedType())
			{
				throw new ArgumentException("Specifies number of seconds but no aggregation type.");
			}
		}

		private static bool HasNumericType(MinervaMetricAttribute metricAttribute)
		{
			return new MetricType[] {MetricType.Long, MetricType.Double}.Contains(metricAttribute.Type);
		}

		private static void AddDimensions(MetricMetadata metadata, MinervaMetricAttribute metricAttribute)
		{
			// Dimensions entries must be Type or Enum instances; anything else, such as a string,
			// throws.
			var anyIsNotTypeOrEnum = metricAttribute.Dimensions.Any(
				d => !(d is Type || d is Enum));

			if (anyIsNotTypeOrEnum)
			{
				throw new ArgumentException($"Invalid dimension not of Type or Enum type for {metadata.Name}");
			}

			// Each enum type in Dimensions expands to one entry per value, each described by its
			// own DimensionAttribute. Non-enum types are filtered out here.
			var enumValuesInTypes = metricAttribute.Dimensions
				.OfType<Type>()
				.Where(type => type.IsEnum)
				.SelectMany(enumType =>
				{
					var values = Enum.GetValues(enumType);
					return values.OfType<Enum>();
				});

			var dimensionMetadataFromInstances = metricAttribute.Dimensions
				.OfType<Enum>()
				.Concat(enumValuesInTypes)
				.Select(GetDimensionMetadata);

			// A type in DimensionTypes instead gives a single entry whose allowed values are all
			// the enum's names.
			var dimensionMetadataFromTypes = from type in metricAttribute.DimensionTypes
											 select GetDimensionMetadata(type);

			// ToDictionary throws if two entries share a Name, so dimension names must be unique
			// within a metric.
			metadata.AllowedDimensions =
				dimensionMetadataFromInstances
				.Concat(dimensionMetadataFromTypes)
				.ToDictionary(m => m.Name, m => m);
		}

		private static void AddPredefinedKeys(MetricMetadata metadata, Enum metricEnum)
		{
			// Keys on the value come before keys on its enum type. Distinct keeps the first of
			// each, so a key given at both levels appears once.
			metadata.PredefinedKeys =
				metricEnum.GetCustomAttributes<PredefinedAttribute>()
				.Concat(metricEnum.GetType().GetCustomAttributes<PredefinedAttribute>())
				.SelectMany(x=>x.Keys)
				.Distinct()
				.ToArray();
		}

		/// <summary>
		/// Returns null when the value has no DimensionAttribute. Otherwise the name defaults to
		/// the value's ToString, and the allowed values come straight from the attribute.
		/// </summary>
		[CanBeNull]
		public static IMetricMetadata GetDimensionMetadata(Enum dimensionEnum)
		{
			if (dimensionEnum is null) throw new ArgumentNullException(nameof(dimensionEnum));

			var dimensionAttribute = dimensionEnum.GetCustomAttribute<DimensionAttribute>();
			if (dimensionAttribute == null)
			{
				return null;
			}

			var metadata = new MetricMetadata {
				Name = dimensionAttribute.Name ?? GetDefaultDimensionName(dimensionEnum),
				Type = dimensionAttribute.Type,
				IsDimension = true,
				AllowedValues = dimensionAttribute.AllowedValues
			};

			return metadata;
		}

		[CanBeNull]
		public static IMetricMetadata GetDimensionMetadata(Type dimensionType)
		{
			if (dimensionType is null) throw new ArgumentNullException(nameof(dimensionType));

			var dimensionAttribute = dimensionType.GetCustomAttribute<DimensionAttribute>();
			if (dimensionAttribute == null)
			{
				return null;
			}

			// The attribute's AllowedValues is ignored here, because the enum's member names
			// become the allowed values.
			var metadata = new MetricMetadata {
				Name = dimensionAttribute.Name ?? dimensionType.Name,
				Type = dimensionAttribute.Type,
				IsDimension = true,
				AllowedValues = Enum.GetNames(dimensionType)
			};

			return metadata;
		}

		private static MinervaMetricAttribute GetMetricAttributeForEnum(Enum enumValue)
		{
			return enumValue.GetCustomAttribute<MinervaMetricAttribute>();
		}

		public static string GetDefaultMetricName(Enum value)
		{
			if (value is null)
				throw new ArgumentNullException(nameof(value));

			// Joining uses the value's ToString, so value Started of enum Upload gives
			// UploadStarted.
			return value.GetType().Name + value;
		}

		private static string GetDefaultDimensionName(Enum value)
		{
			return value.ToString();
		}

		/// <summary>
		/// Used only in exception messages, with the full type name as a prefix.
		/// </summary>
		private static string GetValueName(Enum value)
		{
			return $"{value.GetType()}.{value.ToMetricName()}";
		}
	}
}
