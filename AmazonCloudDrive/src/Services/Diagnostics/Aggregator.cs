/*
 * Samples process CPU, handle, thread and memory readings on every Aggregate call. Once a
 * configured number of samples has built up, it reports each reading's average and maximum as
 * health metrics, tagged with the current transfer state and drive-window state. The aggregations
 * are built once in the constructor, and any whose value cannot be read from the given diagnostics
 * is left out for the object's lifetime. Aggregate drives everything: it bumps the shared sample
 * count, records into every kept aggregation, and calls Flush. Flush reports, resets each
 * aggregation and zeroes the count, so the next window starts clean.
 */
using Amazon.CloudDrive.Services.Diagnostics;
using Amazon.CloudDrive.UI.DriveWindow;
using Serilog.Events;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Amazon.CloudDrive.Services.Diagnostics
{
    public sealed class Aggregator : IAggregator
    {
        private readonly IAppSettings _appSettings;
        private readonly IAppStatus _appStatus;
        private readonly IDriveWindowService _driveWindowService;
        private readonly IDiagnostics _diagnostics;
        private readonly IList<Aggregation> _aggregations;
        private readonly IHealthMetricService _healthMetricService;
        /// <summary>
        /// Counts the samples taken since the last flush. It is compared against each aggregation's
        /// own Count, so only aggregations whose count matches it are reported.
        /// </summary>
        private int _count;

        public Aggregator(IAppSettings appSettings, IAppStatus appStatus, IDriveWindowService driveWindowService, IDiagnostics diagnostics, IHealthMetricService healthMetricService)
        {
            if (appSettings == null)
            {
                throw new System.ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");
            }

            if (appStatus == null)
            {
                throw new System.ArgumentNullException("appStatus", "[NullGuard] appStatus is null.");
            }

            if (driveWindowService == null)
            {
                throw new System.ArgumentNullException("driveWindowService", "[NullGuard] driveWindowService is null.");
            }

            if (diagnostics == null)
            {
                throw new System.ArgumentNullException("diagnostics", "[NullGuard] diagnostics is null.");
            }

            if (healthMetricService == null)
            {
                throw new System.ArgumentNullException("healthMetricService", "[NullGuard] healthMetricService is null.");
            }

            _appSettings = appSettings;
            _appStatus = appStatus;
            _driveWindowService = driveWindowService;
            _diagnostics = diagnostics;
            _aggregations = new List<Aggregation>();
            _healthMetricService = healthMetricService;
            // This runs after _diagnostics is assigned because TryAdd tests each aggregation
            // against it.
            BuildAggregations();
        }

        public IEnumerable<Aggregation> Aggregations => _aggregations;

        /// <summary>
        /// Example: with a reporting count of 10, the tenth call records a sample and then flushes,
        /// so each report covers ten samples.
        /// </summary>
        public void Aggregate()
        {
            _count++;
            Record();
            if (_count >= _appSettings.AppPerformanceAggregationIntervalReportingCount)
            {
                Flush();
            }
        }

        private void BuildAggregations()
        {
            // The raw CPU percentage can pass 100, because processor time sums the time of all
            // threads across cores.
            TryAdd(AggregationBuilder.OfValue((IDiagnostics d) => d.Processor.TimePercentage)
                .ForEvents(
                    HealthMetrics.Performance.AbsoluteCpuTimePercentageAverage,
                    HealthMetrics.Performance.AbsoluteCpuTimePercentageMax));

            // Normalizes the reading to a share of all logical processors: 200 percent on a
            // machine with 4 processors gives 50. A null reading stays null instead of being
            // divided.
            TryAdd(AggregationBuilder.OfValue((IDiagnostics d) =>
            {
                var timePercentage = d.Processor.TimePercentage;
                var processorCount = System.Environment.ProcessorCount;
                return !timePercentage.HasValue ? null : timePercentage.GetValueOrDefault() / processorCount;
            })
                .ForEvents(
                    HealthMetrics.Performance.NormalizedCpuTimePercentageAverage,
                    HealthMetrics.Performance.NormalizedCpuTimePercentageMax));

            TryAdd(AggregationBuilder.OfValue((IDiagnostics d) => d.Processor.HandleCount)
                .ForEvents(
                    HealthMetrics.Performance.HandleCountAverage,
                    HealthMetrics.Performance.HandleCountMax));

            TryAdd(AggregationBuilder.OfValue((IDiagnostics d) => d.Processor.ThreadCount)
                .ForEvents(
                    HealthMetrics.Performance.ThreadCountAverage,
                    HealthMetrics.Performance.ThreadCountMax));

            TryAdd(AggregationBuilder.OfMBValue((IDiagnostics d) => d.Memory.PrivateBytes)
                .ForEvents(
                    HealthMetrics.Performance.PrivateMBAverage,
                    HealthMetrics.Performance.PrivateMBMax));

            TryAdd(AggregationBuilder.OfMBValue((IDiagnostics d) => d.Memory.VirtualBytes)
                .ForEvents(
                    HealthMetrics.Performance.VirtualMBAverage,
                    HealthMetrics.Performance.VirtualMBMax));

            TryAdd(AggregationBuilder.OfMBValue((IDiagnostics d) => d.Memory.WorkingSetBytes)
                .ForEvents(
                    HealthMetrics.Performance.WorkingSetMBAverage,
                    HealthMetrics.Performance.WorkingSetMBMax));
        }

        private void TryAdd(Aggregation aggregation)
        {
            // This check runs once per aggregation and decides its membership for good. Record and
            // Flush only ever see aggregations that passed it.
            if (!aggregation.CanRecord(_diagnostics))
            {
                return;
            }
            _aggregations.Add(aggregation);
        }

        private void Record()
        {
            foreach (var aggregation in _aggregations)
            {
                aggregation.Record(_diagnostics);
            }
        }

        private void Flush()
        {
            // Both pivots are read at flush time, so the whole window is tagged with the state at
            // its end, not with the state at each sample.
            var appPivot = _appStatus.IsTransferring ? Pivots.AppState.Transferring : Pivots.AppState.Idle;
            var driveWindowPivot = _driveWindowService.IsOpen ? Pivots.DriveWindowState.Open : Pivots.DriveWindowState.Closed;
            var pivots = new System.Enum[] { appPivot, driveWindowPivot };

            foreach (var aggregation in _aggregations)
            {
                // An aggregation whose Count differs from the tick count is skipped for this
                // window, but it is still reset below.
                if (_count == aggregation.Count)
                {
                    var average = System.Convert.ToInt64(aggregation.Average);
                    var max = System.Convert.ToInt64(aggregation.Max);

                    // A negative average or maximum goes to the crash log instead of being
                    // reported, and neither value of that pair is sent.
                    if (average < 0 || max < 0)
                    {
                        App.WriteCrashLog(HealthMetrics.Crash.NegativePerformance,
                                          new System.InvalidOperationException("Negative performance metric value encountered\n" +
                                $"                                [({aggregation.AverageEventName}: '{average}'), ({aggregation.MaxEventName}: '{max}')]"));
                    }
                    else
                    {
                        _healthMetricService.AddHealthMetricWithPivots(aggregation.AverageEventName, pivots, counterValue: average);
                        _healthMetricService.AddHealthMetricWithPivots(aggregation.MaxEventName, pivots, counterValue: max);
                        // Only the normalized CPU aggregation also emits a band event, built from
                        // its converted average.
                        if (aggregation.AverageEventName == HealthMetrics.Performance.NormalizedCpuTimePercentageAverage)
                        {
                            var cpuBand = GetNormalizedCpuBand(average);
                            _healthMetricService.AddHealthMetricWithPivots(cpuBand, pivots);
                        }
                    }
                }
                // Every aggregation is reset, reported or not, so no window carries values into
                // the next one.
                aggregation.Reset();
            }
            _count = 0;
        }

        /// <summary>
        /// Buckets a whole percentage: 23 gives Band21to25 and 50 gives Band46to50, while 51
        /// through 75 share Band51to75. Values under 11 give Band0to10, and 76 or more, including
        /// anything over 100, give Band76to100.
        /// </summary>
        private static HealthMetrics.CpuBand GetNormalizedCpuBand(long cpuPercentage)
        {
            return cpuPercentage switch
            {
                < 11 => HealthMetrics.CpuBand.Band0to10,
                >= 11 and < 16 => HealthMetrics.CpuBand.Band11to15,
                >= 16 and < 21 => HealthMetrics.CpuBand.Band16to20,
                >= 21 and < 26 => HealthMetrics.CpuBand.Band21to25,
                >= 26 and < 31 => HealthMetrics.CpuBand.Band26to30,
                >= 31 and < 36 => HealthMetrics.CpuBand.Band31to35,
                >= 36 and < 41 => HealthMetrics.CpuBand.Band36to40,
                >= 41 and < 46 => HealthMetrics.CpuBand.Band41to45,
                >= 46 and < 51 => HealthMetrics.CpuBand.Band46to50,
                >= 51 and < 76 => HealthMetrics.CpuBand.Band51to75,
                _ => HealthMetrics.CpuBand.Band76to100,
            };
        }
    }
}
