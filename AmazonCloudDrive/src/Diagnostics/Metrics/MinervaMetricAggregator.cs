/*
 * Collects long and double metric samples keyed by metric name and dimensions, and for each key
 * emits one total and count per time window through one of two events. Every sample is pushed into
 * a single Rx subject. The pipeline, built once in the constructor, groups samples by key and
 * opens a window on a key's first sample, taking the window length from the selector for that
 * metric name. When the window's timer fires, it sums the samples and raises the long or double
 * event. Dispose completes the subject, which closes all open windows and reports them at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Services.Metrics;
using Serilog;

namespace Amazon.CloudDrive.Diagnostics.Metrics
{
    public class MinervaMetricAggregator : IMetricAggregator<MinervaAggregationKey, long>, IDisposable,
        IMetricAggregator<MinervaAggregationKey, double>
    {
        private readonly System.Reactive.Concurrency.IScheduler _scheduler;
        private readonly Func<Enum, TimeSpan> _aggregationTimeSelector;
        private readonly ILogger _logger;
        private readonly Subject<MinervaKeyValue> _subject;

        public MinervaMetricAggregator(System.Reactive.Concurrency.IScheduler scheduler,
            Func<Enum, TimeSpan> aggregationTimeSelector, ILogger logger)
        {
            _scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
            _aggregationTimeSelector =
                aggregationTimeSelector ?? throw new ArgumentNullException(nameof(aggregationTimeSelector));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _subject = MakeSubject();
        }

        event MetricAggregateHandler<MinervaAggregationKey, long> IMetricAggregator<MinervaAggregationKey, long>
            .AggregationComplete
        {
            // Subscribers of the two interface events land on separate private events, so long and
            // double handlers only see results of their own kind; a null handler is rejected.
            add => LongEvent += value ?? throw new ArgumentNullException(nameof(value));
            remove => LongEvent -= value ?? throw new ArgumentNullException(nameof(value));
        }

        event MetricAggregateHandler<MinervaAggregationKey, double> IMetricAggregator<MinervaAggregationKey, double>
            .AggregationComplete
        {
            add => DoubleEvent += value ?? throw new ArgumentNullException(nameof(value));
            remove => DoubleEvent -= value ?? throw new ArgumentNullException(nameof(value));
        }

        private event MetricAggregateHandler<MinervaAggregationKey, long> LongEvent;
        private event MetricAggregateHandler<MinervaAggregationKey, double> DoubleEvent;

        public void AddMetric(Enum metricName, IDictionary<Enum, object> dimensions, double value)
        {
            if (metricName == null) throw new ArgumentNullException(nameof(metricName));
            if (dimensions == null) throw new ArgumentNullException(nameof(dimensions));

            var key = new MinervaAggregationKey(metricName, dimensions);

            // Values are pushed into a single subject from several threads; the pipeline
            // serializes them with the window timers.
            _subject.OnNext(MakeTuple(key, value));
        }

        public void AddMetric(Enum metricName, IDictionary<Enum, object> dimensions, long value)
        {
            if (metricName == null) throw new ArgumentNullException(nameof(metricName));
            if (dimensions == null) throw new ArgumentNullException(nameof(dimensions));

            var key = new MinervaAggregationKey(metricName, dimensions);

            _subject.OnNext(MakeTuple(key, value));
        }

        private struct MinervaKeyValue
        {
            /// <summary>
            /// Carries one sample; only the value field matching IsLong is set, and the other keeps
            /// its default of zero.
            /// </summary>
            public MinervaAggregationKey Key { get; set; }

            public bool IsLong { get; set; }
            public long LongValue { get; set; }
            public double DoubleValue { get; set; }
        }

        private Subject<MinervaKeyValue> MakeSubject()
        {
            // define key accessor
            MinervaAggregationKey KeySelector(MinervaKeyValue mkv) => mkv.Key;
            var subject = new Subject<MinervaKeyValue>();
            var gate = new object();

            // Synchronizing both the incoming samples and every window timer on the same gate
            // keeps a window from closing while a sample for it is being added. A sample whose key
            // matches an open window under the comparer joins it; one arriving after its window
            // closed starts a new window.
            subject
                .Synchronize(gate)
                .GroupByUntil(KeySelector,
                    group => Observable.Timer(GetAggregationTime(group.Key), _scheduler).Synchronize(gate),
                    MinervaAggregationKey.Comparer)
                .SelectMany(group =>
                {
                    // When the group completes, accumulate all values. Results in a single Key/Value pair
                    var keySelect = Observable.Return(group.Key);
                    var countSelect = group.Count();
                    var longSum = group.Sum(mkv => mkv.LongValue);
                    var doubleSum = group.Sum(mkv => mkv.DoubleValue);
                    // The first sample decides the kind. Each sum adds only the field of its own
                    // kind, while count includes every sample: long 3, double 2.5 and long 4 under
                    // one key give isLong true, longSum 7, doubleSum 2.5 and count 3.
                    var isLong = group.Select(mkv => mkv.IsLong).FirstAsync();

                    _logger.Debug("Started aggregation window for {}", group.Key);

                    // Count, the sums and FirstAsync emit only when the group completes, so Zip
                    // yields a single tuple per window at that moment.
                    return Observable.Zip(keySelect, countSelect, longSum, doubleSum, isLong, Tuple.Create);
                })
                .Where(tuple => tuple.Item2 > 0)
                .Subscribe((result) =>
                {
                    var (key, count, longSum, doubleSum, isLong) = result;
                    _logger.Debug("Completed aggregation window for {} sum: {} count: {}", key, longSum, count);

                    // Handlers run on whichever thread completed the window: the scheduler's timer
                    // or the caller of Dispose.
                    if (isLong)
                        {
                            var eventArgs = new AggregationCompleteEventArgs<MinervaAggregationKey, long>(key, longSum, count);
                            LongEvent?.Invoke(this, eventArgs);
                        }
                        else
                        {
                            var eventArgs = new AggregationCompleteEventArgs<MinervaAggregationKey, double>(key, doubleSum, count);
                            DoubleEvent?.Invoke(this, eventArgs);
                        }
                });

            return subject;
        }

        public void Dispose()
        {
            CompleteAllAggregations();
        }

        private void CompleteAllAggregations()
        {
            _logger.Debug("Completing pending metric aggregations");
            // Completing the subject completes every open group, so pending totals are reported
            // immediately instead of waiting for their timers.
            _subject.OnCompleted();
        }

        private MinervaKeyValue MakeTuple(MinervaAggregationKey key, long value) =>
            new MinervaKeyValue {Key = key, LongValue = value, IsLong = true};

        private MinervaKeyValue MakeTuple(MinervaAggregationKey key, double value) =>
            new MinervaKeyValue {Key = key, DoubleValue = value, IsLong = false};

        private TimeSpan GetAggregationTime(MinervaAggregationKey key) =>
            _aggregationTimeSelector(key.MetricName);
    }
}
