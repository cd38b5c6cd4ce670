/*
 * Tracks one worker's lifecycle state and crash history for observers. Refresh moves the current
 * state into PreviousState before setting the new one, raising change notifications around it.
 * ReportCrash logs the exception, records health metrics and keeps a set of recent crash times,
 * pruning expired ones under a lock.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using ReactiveUI;

namespace Amazon.CloudDrive.Infrastructure.State.Workers
{
    public class WorkerState : ReactiveLiteObject, IWorkerState
    {

        /// <summary>
        /// With this constructor Worker stays null, and WorkerName then yields null through its
        /// null-conditional access.
        /// </summary>
        private WorkerState()
        {
        }

        public WorkerState([NotNull] IWorker worker)
        {
            if (worker == null) throw new ArgumentNullException(nameof(worker));

            PreviousState = AggregatedWorkerState.Stopped;
            State = AggregatedWorkerState.Transitioning;
            Worker = worker;
            CrashReportingTimes = new HashSet<DateTimeOffset>();
        }

        public IWorker Worker { get; }
        public string WorkerName => Worker?.GetType()?.Name;
        

        private AggregatedWorkerState _state;
        public AggregatedWorkerState State
        {
            get => _state;
            private set => this.RaiseAndSetIfChanged(ref _state, value);
        }

        public AggregatedWorkerState PreviousState { get; private set; }

        public HashSet<DateTimeOffset> CrashReportingTimes { get; private set; }

        private readonly object _crashReportingLock = new object();

        public void ReportCrash([NotNull] Exception unhandledException, DateTimeOffset crashTime, DateTimeOffset crashExpirationTime)
        {
            if (unhandledException == null) throw new ArgumentNullException(nameof(unhandledException));

            lock (_crashReportingLock)
            {
                App.Logger.Fatal(unhandledException, "Worker Crashed: " + Worker.GetType().FullName);
                App.AddHealthMetric(HealthMetrics.Fatal.WorkerCrash);
                App.AddHealthMetric(Worker.WorkerCrashMetric);
                App.WriteCrashLog(HealthMetrics.Crash.Background, unhandledException, Worker.WorkerCrashMetric.ToString());

                // Entries strictly earlier than the expiration time are dropped before the new
                // time is added, so the set keeps only crashes at or after that cutoff; an
                // identical timestamp is stored once.
                CrashReportingTimes.RemoveWhere(x => x < crashExpirationTime);
                CrashReportingTimes.Add(crashTime);
            }
        }

        public void Refresh(AggregatedWorkerState newState)
        {
            RaisePropertyChanging(nameof(PreviousState));

            PreviousState = State;
            State = newState;

            RaisePropertyChanged(nameof(PreviousState));
        }
    }
}
