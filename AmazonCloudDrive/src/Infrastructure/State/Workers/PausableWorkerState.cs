/*
 * Extends the worker state with the reason a pausable worker is paused. The pause source is
 * updated on each refresh, and the property raises a change notification only when its value
 * actually differs.
 */
using System;
using JetBrains.Annotations;
using NullGuard;
using ReactiveUI;

namespace Amazon.CloudDrive.Infrastructure.State.Workers
{
    public sealed class PausableWorkerState : WorkerState, IPausableWorkerState
    {
        private PauseSource _pauseSource;

        public PausableWorkerState([NotNull] Amazon.CloudDrive.Workers.IPausableWorker worker) : base(worker)
        {
            if (worker == null) { 
                throw new ArgumentNullException(nameof(worker));
            }
        }

        public PauseSource PauseSource
        {
            get => _pauseSource;
            private set => this.RaiseAndSetIfChanged(ref _pauseSource, value);
        }

        public void Refresh(AggregatedWorkerState state, PauseSource pauseSource = PauseSource.None)
        {
            // The pause source is set before the base refresh runs, so any notification that
            // refresh raises already sees the new pause source. When the caller omits it, the
            // value resets to None.
            PauseSource = pauseSource;
            base.Refresh(state);
        }
    }
}
