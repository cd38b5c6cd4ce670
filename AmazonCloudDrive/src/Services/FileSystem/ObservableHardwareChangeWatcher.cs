/*
 * The constructor takes a first snapshot of mounted drives keyed by root path and starts an Rx
 * interval timer that calls Poll. Each poll lists the drives again, stores the new snapshot and
 * diffs the two key sets. Within one poll, removals are raised before arrivals, and subscribers
 * run synchronously on the timer's callback. Only the keys are compared, so a drive whose details
 * change under an unchanged root raises nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <summary>
    /// Reports volumes mounted and unmounted: the mounted disk, removable and network drives are
    /// listed every few seconds and compared with the previous list. An arrival carries the new drive's details, a removal the
    /// details last seen at that path.
    /// </summary>
    public class ObservableHardwareChangeWatcher : IObservableHardwareChangeWatcher
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(5);

        private readonly IExternalDriveService _driveService;
        private readonly ILogger _logger;
        private readonly Subject<ObservableHardwareChangeWatcherArgs> _arrival = new Subject<ObservableHardwareChangeWatcherArgs>();
        private readonly Subject<ObservableHardwareChangeWatcherArgs> _removal = new Subject<ObservableHardwareChangeWatcherArgs>();
        private readonly IDisposable _polling;
        /// <summary>
        /// Replaced whole by each poll, never edited in place, so removal events can still read the
        /// previous snapshot.
        /// </summary>
        private Dictionary<string, DriveDetails> _mounted;

        public ObservableHardwareChangeWatcher([NotNull] IExternalDriveService driveService, [NotNull] ILogger logger)
        {
            _driveService = driveService ?? throw new ArgumentNullException(nameof(driveService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // Taking the snapshot before the timer starts keeps drives that are already mounted
            // from being reported as arrivals. An exception here is not caught and fails the
            // constructor.
            _mounted = ListMounted();
            _polling = Observable.Interval(PollInterval).Subscribe(_ => Poll());
        }

        public IObservable<ObservableHardwareChangeWatcherArgs> DeviceArrival => _arrival;

        public IObservable<ObservableHardwareChangeWatcherArgs> DeviceRemoval => _removal;

        private Dictionary<string, DriveDetails> ListMounted()
        {
            // A drive whose details cannot be read is still listed, with a null value, so the
            // OldDetails or NewDetails of an event can be null.
            return DriveInfo.GetDrives()
                .Where(d => d.IsReady && d.DriveType is DriveType.Fixed or DriveType.Removable or DriveType.Network)
                .ToDictionary(d => d.RootDirectory.FullName, d => _driveService.GetDetails(d.RootDirectory.FullName));
        }

        private void Poll()
        {
            try
            {
                var now = ListMounted();
                // The new snapshot is stored before any event is raised. If a subscriber throws,
                // the catch below logs it, and the changes not yet raised in this poll are not
                // raised on a later poll.
                var before = _mounted;
                _mounted = now;

                foreach (var gone in before.Keys.Except(now.Keys))
                {
                    _logger.Information("Volume removed at {path}", gone);
                    _removal.OnNext(new ObservableHardwareChangeWatcherArgs { Path = gone, OldDetails = before[gone] });
                }

                foreach (var added in now.Keys.Except(before.Keys))
                {
                    _logger.Information("Volume mounted at {path}", added);
                    _arrival.OnNext(new ObservableHardwareChangeWatcherArgs { Path = added, NewDetails = now[added] });
                }
            }
            catch (Exception e)
            {
                // When listing fails before the swap, the old snapshot stays, so the next poll
                // compares against it and no change is lost.
                _logger.Error(e, "Failed to list the mounted volumes");
            }
        }

        public void Dispose()
        {
            // The timer is stopped before the subjects complete, so later ticks do not push values
            // into completed subjects.
            _polling.Dispose();
            _arrival.OnCompleted();
            _removal.OnCompleted();
        }
    }
}
