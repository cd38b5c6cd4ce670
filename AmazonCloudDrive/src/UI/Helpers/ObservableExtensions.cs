/*
 * Lets a stream be paused: while the pause stream reports true, source items are held in a replay
 * buffer, and when it turns false the held items are emitted before live items continue.
 * PausableInternal does this by switching between an empty stream while paused and, on resume, the
 * buffer followed by the live stream or the live stream alone. The simple overload prefixes the
 * pause stream with a start state. The other overload also starts a fresh buffer whenever a clear
 * trigger fires while paused, dropping what was held.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Amazon.CloudDrive.UI.Helpers
{
    public static class ObservableExtensions
    {
        public static IObservable<T> Pausable<T>(
            this IObservable<T> sourceStream,
            IObservable<bool> isPausedStream,
            IObservable<Unit> clearBufferTriggerStream)
        {
            if (sourceStream == null) throw new ArgumentNullException(nameof(sourceStream));
            if (isPausedStream == null) throw new ArgumentNullException(nameof(isPausedStream));
            if (clearBufferTriggerStream == null) throw new ArgumentNullException(nameof(clearBufferTriggerStream));

            return Observable.Create((IObserver<T> o) =>
            {
                // Publish and Replay(1) let every inner PausableInternal rebuilt by Switch share
                // one source subscription and see the latest pause state at once; both are
                // connected only after the pipeline is subscribed, in the CompositeDisposable
                // below.
                var connectableSource = sourceStream.Publish();

                var connectableIsPaused = isPausedStream
                    .DistinctUntilChanged()
                    .Replay(1);

                // Ensure that the first selection of the Switch represents the first emission of 'isPausedStream'
                var initialized = false;

                var buffersSubscription = clearBufferTriggerStream
                    // We are expecting clearBufferStream to emit something immediately after the first emission of 'isPausedStream',
                    // just to set off Observable.Empty when 'isPausedStream' is first 'true'
                    .StartWith(Unit.Default)

                    // React to both 'isPausedStream' and 'clearBufferStream', ONLY when 'isPausedStream' is 'true'.
                    // (In the event that 'clearBufferStream' triggers when 'isPausedStream' is 'false', we can ignore it).
                    .CombineLatest(
                        connectableIsPaused,
                        (clearBuffer, isPaused) => new { clearBuffer, isPaused })
                    .Where(t => !initialized || t.isPaused)
                    .Do(a => initialized = true)

                    // Either flush the buffer to 'o', or pause and start buffering again
                    .Select(_ => connectableSource.PausableInternal(connectableIsPaused))
                    .Switch()
                    .Subscribe(o);

                return new CompositeDisposable(
                    buffersSubscription,
                    connectableIsPaused.Connect(),
                    connectableSource.Connect());
            })!;
        }

        public static IObservable<T> Pausable<T>(
            this IObservable<T> sourceStream,
            IObservable<bool> isPausedStream,
            bool startPaused = false)
        {
            if (sourceStream == null) throw new ArgumentNullException(nameof(sourceStream));
            if (isPausedStream == null) throw new ArgumentNullException(nameof(isPausedStream));

            return sourceStream.PausableInternal(isPausedStream.StartWith(startPaused))!;
        }

        private static IObservable<T> PausableInternal<T>(this IObservable<T> sourceStream, IObservable<bool> isPausedStream)
        {
            return Observable.Create((IObserver<T> o) =>
            {
                // Holds the source subscription feeding the current buffer; assigning a new one
                // disposes the previous one.
                var replaySubjectSubscription = new SerialDisposable();
                var subscription = sourceStream.Publish(stream =>
                {
                    ReplaySubject<T>? replaySubject = null;

                    return isPausedStream
                        .DistinctUntilChanged()
                        .Select(isPaused =>
                        {
                            if (isPaused)
                            {
                                // On going paused, a fresh unbounded ReplaySubject records every
                                // item from now on and nothing is forwarded.
                                replaySubject = new ReplaySubject<T>();
                                replaySubjectSubscription.Disposable = stream.Subscribe(replaySubject);
                                return Observable.Empty<T>();
                            }

                            if (replaySubject != null)
                            {
                                // On resume, the buffered items are replayed first and live items
                                // follow; completing the subject is what lets Concat move on to
                                // the live stream once the buffer is drained.
                                var result = Observable.Concat(replaySubject, stream);
                                replaySubject.OnCompleted();
                                replaySubject = null;
                                return result;
                            }
                            // Not paused with nothing buffered, as when the first pause value is
                            // false, so items pass straight through.
                            return stream;
                        })
                        .Switch();
                }).Subscribe(o);

                return new CompositeDisposable(subscription, replaySubjectSubscription);
            });
        }
    }
}
