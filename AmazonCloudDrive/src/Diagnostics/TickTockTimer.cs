/*
 * Publishes the current local time through Tick every three seconds, starting three seconds after
 * construction, from a System.Threading.Timer callback.
 */
using JetBrains.Annotations;
using System;
using System.Reactive.Subjects;
using System.Threading;

namespace Amazon.CloudDrive.Diagnostics
{
    public class TickTockTimer : IDisposable
    {
        private readonly Timer _timer;
        private readonly Subject<DateTimeOffset> _tick;

        public TickTockTimer()
        {
            _timer = new Timer(TimerCallback, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));
            _tick = new Subject<DateTimeOffset>();
        }

        private void TimerCallback([CanBeNull] object state)
        {
            _tick.OnNext(DateTimeOffset.Now);
        }

        /// <summary>
        /// Tick is a plain subject, so subscribers see only ticks raised after they subscribe;
        /// Dispose stops the timer but does not complete the subject.
        /// </summary>
        public virtual IObservable<DateTimeOffset> Tick => _tick;

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
