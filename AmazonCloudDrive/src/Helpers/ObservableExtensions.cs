/*
 * Extension operators for Rx observables: batching under a database lock, sliding buffers,
 * threshold signals, tracing, leading-edge sampling, retry with delays, and small adapters. The
 * main chain is in BufferUntilDatabaseWriteConnectionLockAquired. Non-empty lists are split into
 * windows. The private window operator holds each window back until it first produces something.
 * The subscriber then takes the write lock, closes the window and flattens it. The other operators
 * stand alone, and each keeps its state per subscription, created inside Observable.Create or
 * Publish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Amazon.CloudDrive.Database;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Helpers
{
	using static App;

	[PublicAPI]
	public static class ObservableExtensions
	{
		/// <summary>
		/// Re-emits each inner window as a ReplaySubject, but only once that window produces its
		/// first value, error or completion, so downstream never receives a window that has
		/// produced nothing yet. Because the subject replays, values pushed before downstream
		/// subscribes to it are still delivered.
		/// </summary>
		private static IObservable<IObservable<TSource>> DelayWindowOpeningUntilFirstOnNext<TSource>(this IObservable<IObservable<TSource>> source) =>
			Observable.Create
			((IObserver<IObservable<TSource>> obs) =>
			{
				// The current replay subject and whether it has been handed to obs; both are
				// shared by successive inner windows of one subscription.
				var replay = new ReplaySubject<TSource>();
				var replayAnnounced = false;

				return source
					.Subscribe
					(x =>
						{
							x.Subscribe(y =>
							{
								replay.OnNext(y);

								if (!replayAnnounced)
								{
									replayAnnounced = true;
									obs.OnNext(replay);
								}
							}, exc =>
							{
								replay.OnError(exc);

								if (!replayAnnounced)
								{
									replayAnnounced = true;
									// An error or completion with no earlier value still announces
									// the subject, so downstream gets a window that is already
									// finished.
									obs.OnNext(replay);
								}

								// Reset so the next inner window fills a fresh subject; the
								// finished one has already been emitted.
								replayAnnounced = false;
								replay = new ReplaySubject<TSource>();

							}, () =>
							{
								replay.OnCompleted();

								if (!replayAnnounced)
								{
									replayAnnounced = true;
									obs.OnNext(replay);
								}

								replayAnnounced = false;
								replay = new ReplaySubject<TSource>();

							});
						},
						obs.OnError,
						obs.OnCompleted);
			});

		/// <summary>
		/// Merges incoming lists into batches and calls onNext with each batch while the database
		/// write connection lock is held. Lists that arrive while the subscriber waits for the lock
		/// join the same window. For example, lists of 2 and 3 items arriving before the lock is
		/// obtained give one buffer of 5 items.
		/// </summary>
		public static IDisposable BufferUntilDatabaseWriteConnectionLockAquired<TSource>(
			[NotNull] this IObservable<IList<TSource>> source,
			[NotNull] Action<IList<TSource>> onNext,
			[NotNull] BaseDatabase db,
			[NotNull] string reason,
			TimeSpan timeout)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source), "[NullGuard] source is null.");
			if (onNext == null)
				throw new ArgumentNullException(nameof(onNext), "[NullGuard] onNext is null.");
			if (db == null)
				throw new ArgumentNullException(nameof(db), "[NullGuard] db is null.");
			if (reason == null)
				throw new ArgumentNullException(nameof(reason), "[NullGuard] reason is null.");

			var closeWindow = new Subject<Unit>();

			return
				source
					.Where(x => x.Count > 0)
					.Window(() => closeWindow)
					.DelayWindowOpeningUntilFirstOnNext()
					.Subscribe
					(o =>
					{
						// The lock is taken before the window is closed, so everything that
						// arrived while waiting belongs to this batch.
						using(db.GetWriteConnectionLock(reason, timeout))
						{
							// Closing the window completes its replay subject, which is what lets
							// the Wait below return.
							closeWindow.OnNext(Unit.Default);

							// Wait blocks the subscriber thread, still inside the lock, until the
							// flattened window has completed.
							IList<TSource> buffer =
								o
									.SelectMany(x => x)
									.ToList()
									.Wait();

							onNext(buffer);
						}
					});
		}

		/// <summary>
		/// Emits the latest count items after each input. With count 3 and inputs 1,2,3,4, it emits
		/// [1], [1,2], [1,2,3], [2,3,4]. With count 0 or less, the queue is emptied each time and
		/// empty lists are emitted.
		/// </summary>
		[NotNull]
		public static IObservable<List<TSource>> SlidingBuffer<TSource>([NotNull] this IObservable<TSource> source, int count)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source), "[NullGuard] source is null.");

			return Observable.Create<List<TSource>>(obs =>
			{
				var queue = new Queue<TSource>();

				return source.Subscribe
					(t =>
					{
						queue.Enqueue(t);

						while (queue.Count > count)
						{
							queue.Dequeue();
						}

						// A new list each time, so a list already emitted does not change when the
						// queue does.
						obs.OnNext(new List<TSource>(queue.ToArray()));
					},
					obs.OnError,
					obs.OnCompleted);
			});
		}

		/// <summary>
		/// Emits Unit when the summed countFunc of items seen within the last time window reaches
		/// the threshold, then starts counting from empty. The window and threshold are read again
		/// for each item. For example, with a 10 s window and threshold 5, counts 2, 2 and 1
		/// arriving within 10 s signal on the third.
		/// </summary>
		[NotNull]
		public static IObservable<Unit> PublishAfterExceedingThresholdInSlidingTimeBuffer<T>(
			[NotNull] this IObservable<T> source,
			[NotNull] Func<T, int> countFunc,
			[NotNull] Func<TimeSpan> getTimeWindow,
			[NotNull] Func<int> getThreshold,
			[NotNull] ISchedulers schedulers)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source), "[NullGuard] source is null.");
			if (countFunc == null)
				throw new ArgumentNullException(nameof(countFunc), "[NullGuard] countFunc is null.");
			if (getTimeWindow == null)
				throw new ArgumentNullException(nameof(getTimeWindow), "[NullGuard] getTimeWindow is null.");
			if (getThreshold == null)
				throw new ArgumentNullException(nameof(getThreshold), "[NullGuard] getThreshold is null.");
			if (schedulers == null)
				throw new ArgumentNullException(nameof(schedulers), "[NullGuard] schedulers is null.");

			return Observable.Create<Unit>(o =>
			{
				var list = new Queue<Timestamped<T>>();

				return source
					.Timestamp(schedulers.TaskpoolScheduler)
					.Subscribe(tx =>
					{
						var timeWindow = getTimeWindow();
						var threshold = getThreshold();

						// Timestamps come from the same scheduler as Now, so expired items are
						// found by a plain comparison.
						var timeStart = schedulers.TaskpoolScheduler.Now - timeWindow;
						// The queue is in arrival order, so pruning stops at the first item still
						// inside the window.
						while (list.Count > 0 && list.Peek().Timestamp < timeStart)
						{
							list.Dequeue();
						}
						list.Enqueue(tx);

						var count =
							list
								.Select(x => countFunc(x.Value))
								.Sum();

						Logger.Debug("added {0} events for {1} to the current window which has a count of {2}",
							countFunc(tx.Value), typeof(T).Name, count);

						if (count >= threshold)
						{
							o.OnNext(Unit.Default);
							// After a signal the threshold must be reached again by new items
							// alone.
							list.Clear();
						}
					},
					o.OnError,
					o.OnCompleted);
			});
		}

		[NotNull]
		public static IObservable<TSource> Trace<TSource>([NotNull] this IObservable<TSource> source, [NotNull] string name)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source), "[NullGuard] source is null.");
			if (name == null)
				throw new ArgumentNullException(nameof(name), "[NullGuard] name is null.");

			return Trace(source, name, m => System.Diagnostics.Trace.WriteLine(m));
		}

		[NotNull]
		public static IObservable<TSource> Trace<TSource>([NotNull] this IObservable<TSource> source, [NotNull] string name, [NotNull] ILogger logger)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source), "[NullGuard] source is null.");
			if (name == null)
				throw new ArgumentNullException(nameof(name), "[NullGuard] name is null.");
			if (logger == null)
				throw new ArgumentNullException(nameof(logger), "[NullGuard] logger is null.");

			return Trace(source, name, m => logger.Information(m));
		}

		/// <summary>
		/// Each subscription gets a number from a counter shared by the returned observable, and
		/// each event is written as name, number, event and value. For example, name "Upload" on
		/// the second subscription writes "Upload2: OnNext(42)".
		/// </summary>
		[NotNull]
		public static IObservable<TSource> Trace<TSource>([NotNull] this IObservable<TSource> source, [NotNull] string name, [NotNull]Action<string> traceOutput)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source), "[NullGuard] source is null.");
			if (name == null)
				throw new ArgumentNullException(nameof(name), "[NullGuard] name is null.");
			if (traceOutput == null)
				throw new ArgumentNullException(nameof(traceOutput), "[NullGuard] traceOutput is null.");

			var tracersCreated = 0;

			return Observable
				.Create<TSource>(observer =>
				{
					var traceId = ++tracersCreated;

					Action<string, object> trace = (m, v) => traceOutput($"{name}{traceId}: {m}({v})");
					trace("Subscribe", "");

					var disposable = source
						.Subscribe(v =>
						{
							trace("OnNext", v);
							observer.OnNext(v);
						},
						(Exception e) =>
						{
							trace("OnError", "");
							observer.OnError(e);
						},
						() =>
						{
							trace("OnCompleted", "");
							observer.OnCompleted();
						});

					// The Dispose trace is written before unsubscribing from the source.
					return () =>
					{
						trace("Dispose", "");
						disposable.Dispose();
					};
				});
		}

		/// <summary>
		/// Passes the first item, then drops items until sampleDuration after it has passed. With 1
		/// s and items at 0, 0.4 and 1.2 s, items 0 and 1.2 pass. A window closes when the first
		/// item it saw reappears from the delayed copy of the shared source.
		/// </summary>
		[NotNull]
		public static IObservable<TSource> SampleFirst<TSource>(
			[NotNull] this IObservable<TSource> source,
			TimeSpan sampleDuration,
			[CanBeNull] IScheduler scheduler = null)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source), "[NullGuard] source is null.");

			scheduler = scheduler ?? Scheduler.Default;

			return Observable.Publish
				(source, (ps) =>
					ps.Window(() => ps.Delay(sampleDuration, scheduler))
						.SelectMany(o => o.Take(1)));
		}

		/// <summary>
		/// Subscribes again after an error that retryOnError accepts, at most retryCount times,
		/// waiting strategy(n) before the n-th new try. Other errors, and the error after the last
		/// try, go on to the subscriber.
		/// </summary>
		public static IObservable<TSource> RetryWithBackoffStrategy<TSource>([NotNull] this IObservable<TSource> source, int retryCount,
			[NotNull] Func<int, TimeSpan> strategy, [NotNull] Func<Exception, bool> retryOnError, IScheduler scheduler = null)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			if (strategy == null) throw new ArgumentNullException(nameof(strategy));
			if (retryOnError == null) throw new ArgumentNullException(nameof(retryOnError));
			scheduler = scheduler ?? Scheduler.Default;

			// With retryCount 2 the source is subscribed up to three times, waiting strategy(1)
			// and then strategy(2) before the later tries. Each try's Catch decides whether to
			// start the next one.
			IObservable<TSource> Attempt(int attempt) =>
				(attempt == 0 ? source : source.DelaySubscription(strategy(attempt), scheduler))
				.Catch<TSource, Exception>(e => attempt < retryCount && retryOnError(e) ? Attempt(attempt + 1) : Observable.Throw<TSource>(e));

			// Defer makes every subscriber start its own tries from 0.
			return Observable.Defer(() => Attempt(0));
		}

		public static IDisposable SubscribeOnError<TSource>([NotNull] this IObservable<TSource> source, [NotNull] Action<Exception> onError)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source), "[NullGuard] source is null.");
			if (onError == null)
				throw new ArgumentNullException(nameof(onError), "[NullGuard] onError is null.");

			// Values and completion are ignored; only errors reach onError.
			return source.Subscribe(_ => { }, onError);
		}

		[NotNull]
		public static IObservable<Unit> ToUnit<T>([NotNull] this IObservable<T> source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source), "[NullGuard] source is null.");

			return source.Select(_ => Unit.Default);
		}

		[NotNull]
		public static IObservable<Unit> ToDistinctUnit<T>([NotNull] this IObservable<T> source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source), "[NullGuard] source is null.");

			// Consecutive equal values, by default equality, produce a single Unit.
			return source.DistinctUntilChanged().Select(_ => Unit.Default);
		}

		[NotNull]
		public static IObservable<T> Delay<T>(
			[NotNull] this IObservable<T> source,
			[NotNull] Func<T, TimeSpan> durationSelector,
			[NotNull] IScheduler scheduler)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source), "[NullGuard] source is null.");
			if (durationSelector == null)
				throw new ArgumentNullException(nameof(durationSelector), "[NullGuard] durationSelector is null.");
			if (scheduler == null)
				throw new ArgumentNullException(nameof(scheduler), "[NullGuard] scheduler is null.");

			// Each item waits its own duration, so items can come out of order. For example, an
			// item delayed 3 s and a later one delayed 1 s come out later item first.
			return source.SelectMany(t => Observable.Timer(durationSelector(t), scheduler).Select(_ => t));
		}
	}
}
