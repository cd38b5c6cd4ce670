/*
 * Decides whether a metric is denied by checking it against three lookups built from a list of
 * deny rules: denied metric names, whole denied groups, and denied schemas within a group. The
 * rules are loaded from app settings in the constructor and loaded again whenever the settings
 * change. Each load replaces all three lookups rather than adding to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.CloudDrive.Infrastructure;
using Serilog;

namespace Amazon.CloudDrive.Diagnostics.Metrics
{
    /// <summary>
    /// Deny metrics based on the deny rules
    /// </summary>
    public class MetricsDenier : IMetricsDenier
    {
        private ISet<string> GroupsDeniedList { get; set; }
        private ISet<string> MetricNamesDeniedList { get; set; }

        private IDictionary<string, ISet<string>> GroupSchemaDeniedList { get; set; }

        public MetricsDenier(IAppSettings appSettings)
        {
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));

            LoadDeniedMetrics(appSettings.MetricsDeniedList);

            // List equality is by reference, so DistinctUntilChanged reloads only when the
            // settings hand out a different list instance.
            appSettings.Changed
                .Select((settings) => settings.MetricsDeniedList)
                .DistinctUntilChanged()
                .Subscribe(LoadDeniedMetrics);
        }

        public bool IsMetricDenied(IMetricMetadata metadata)
        {
            if (metadata == null) throw new ArgumentNullException(nameof(metadata));

            // A metric is denied if any one check matches: its name, its whole group, or its group
            // together with its schema.
            if (MetricNamesDeniedList.Contains(metadata.Name))
                return true;

            if (GroupsDeniedList.Contains(metadata.GroupId))
                return true;

            return GroupSchemaDeniedList.TryGetValue(metadata.GroupId, out var schema) &&
                   schema.Contains(metadata.SchemaId);
        }

        public void LoadDeniedMetrics(List<DenyRule> deniedList)
        {
            if (deniedList == null) throw new ArgumentNullException(nameof(deniedList));

            GroupsDeniedList = new HashSet<string>();
            MetricNamesDeniedList = new HashSet<string>();
            GroupSchemaDeniedList = new Dictionary<string, ISet<string>>();

            // Each rule feeds exactly one lookup. A metric name wins over any group or schema in
            // the same rule. A group with no schema denies the whole group, while a group with a
            // schema denies only that pair, and several schemas for one group are collected into
            // one set. A rule with neither name nor group is ignored.
            foreach (var rule in deniedList)
            {
                if (!string.IsNullOrEmpty(rule.MetricName))
                    MetricNamesDeniedList.Add(rule.MetricName);
                else
                {
                    // For a group, schemaId is evaluated only if a group is given.
                    if (!string.IsNullOrEmpty(rule.MetricGroupId))
                    {
                        if (string.IsNullOrEmpty(rule.SchemaId))
                        {
                            GroupsDeniedList.Add(rule.MetricGroupId);
                        }
                        else
                        {
                            if (GroupSchemaDeniedList.TryGetValue(rule.MetricGroupId, out var schemaSet))
                                schemaSet.Add(rule.SchemaId);
                            else
                            {
                                GroupSchemaDeniedList.Add(
                                    rule.MetricGroupId,
                                    new HashSet<string>() { rule.SchemaId }
                                );
                            }
                        }
                    }
                }
            }
        }
    }
}
