/*
 * Drives MinervaMetricAggregator on a HistoricalScheduler, so its windows close only when the test
 * advances virtual time, and collects every AggregationComplete event. DayOfWeek values stand in
 * for any Enum as metric and dimension keys. The endpoint test gives RegionalEndpointResolver a
 * Fake ILocalization whose CustomerRegion comes from the table.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Diagnostics.Metrics;
using Amazon.CloudDrive.Services.Metrics;
using Serilog;
using Xunit;

namespace AmazonCloudDrive.Tests.Diagnostics
{
    // The rules metric uploads rest on: aggregated health metrics are summed once per window and
    // per dimension set, and business metrics go to the Sushi host of the customer's region.
    public class MetricRulesTests
    {
        [Fact]
        public void AggregatedMetricIsReportedOncePerWindowAndDimensions()
        {
            var scheduler = new HistoricalScheduler();
            // The function gives every metric a five-minute window.
            var aggregator = new MinervaMetricAggregator(scheduler, _ => TimeSpan.FromMinutes(5), Log.Logger);
            var reported = new List<AggregationCompleteEventArgs<MinervaAggregationKey, long>>();
            ((IMetricAggregator<MinervaAggregationKey, long>)aggregator).AggregationComplete += (_, e) => reported.Add(e);

            // The two dimension sets differ only in their value, so they aggregate apart.
            var upload = new Dictionary<Enum, object> { [DayOfWeek.Monday] = "upload" };
            var download = new Dictionary<Enum, object> { [DayOfWeek.Monday] = "download" };
            aggregator.AddMetric(DayOfWeek.Friday, upload, 2L);
            aggregator.AddMetric(DayOfWeek.Friday, upload, 3L);
            aggregator.AddMetric(DayOfWeek.Friday, download, 7L);
            // At 4 minutes the window is still open, so nothing has been reported yet.
            scheduler.AdvanceBy(TimeSpan.FromMinutes(4));
            Assert.Empty(reported);

            // At 6 minutes the window has closed: one event per dimension set, with the uploads
            // summing to 2+3=5 over 2 adds.
            scheduler.AdvanceBy(TimeSpan.FromMinutes(2));
            Assert.Equal(2, reported.Count);
            var uploads = Assert.Single(reported, e => "upload".Equals(e.Key.Dimensions[DayOfWeek.Monday]));
            Assert.Equal((5L, 2), (uploads.Sum, uploads.Count));

            aggregator.AddMetric(DayOfWeek.Friday, upload, 1L);
            // Dispose reports the pending upload without waiting for its window, which makes a
            // third event.
            aggregator.Dispose();
            Assert.Equal(3, reported.Count);
        }

        [Theory]
        [InlineData("us", "unagi-na")]
        [InlineData("GB", "unagi-eu")]
        [InlineData("JP", "unagi-fe")]
        [InlineData(null, "unagi-na")]
        public void BusinessMetricsGoToTheSushiHostOfTheCustomerRegion(string region, string host)
        {
            var localization = Fake<ILocalization>.Of(new Dictionary<string, object> { ["CustomerRegion"] = region });

            Assert.StartsWith($"https://{host}.telemetry.example/", new RegionalEndpointResolver(localization, Log.Logger).GetSushiEndpoint());
        }
    }
}
