/*
 * Watches one folder through macOS FSEvents and republishes its changes as FileSystemEvent objects
 * on Changed. Events arrive in batches; they are flattened and grouped per path, and each burst is
 * reduced to its last event once 100 ms pass with no further events on that path. Each surviving
 * event is then classified from its flag bits into a target type and a change type. The
 * constructor schedules the stream on the main run loop and starts it, and Dispose tears the
 * stream down before releasing the subscriptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using CoreFoundation;
using CoreServices;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using Amazon.CloudDrive.Services.FilesSync.Model;


namespace Amazon.CloudDrive.Services.FileSystem
{
    public class ObservableFileSystemWatcher : IObservableFileSystemWatcher, IDisposable
    {
        private readonly FSEventStream _eventStream;
        private readonly TimeSpan _latency;
        private readonly ParallelSubject<FileSystemEvent> _eventSubject;
        private IDisposable _eventSubscription;

        private readonly TimeSpan _processFSEventsLatency;

        public ObservableFileSystemWatcher([NotNull] string folderPath)
        {
            // Latency handed to FSEvents, which may hold notifications for up to this long before
            // delivering them as one batch.
            _latency = TimeSpan.FromSeconds(3);
            _processFSEventsLatency = TimeSpan.FromMilliseconds(100);
            // IgnoreSelf drops changes made by this process, and FileEvents requests per-file
            // notifications rather than per-directory ones.
            _eventStream = new FSEventStream(new[] { folderPath },
                                          _latency,
                                          FSEventStreamCreateFlags.IgnoreSelf
                                          | FSEventStreamCreateFlags.FileEvents
                                         );

            _eventSubject = new ParallelSubject<FileSystemEvent>(50);

            _eventSubscription =
                Observable
                    .FromEventPattern<FSEventStreamEventsHandler, FSEventStreamEventsArgs>(
                        h => _eventStream.Events += h,
                        h => _eventStream.Events -= h)
                    .SelectMany(eventStreamArgs => eventStreamArgs.EventArgs.Events)
                    .GroupByUntil(fsEvent => fsEvent.Path,
                                  pathGroup => pathGroup.Throttle(_processFSEventsLatency))
                    .Select(fsEventGroup =>
                    {
                        // Counts every raw event entering a group, before throttling reduces them.
                        fsEventGroup.Subscribe(events =>
                        {
                            App.AddHealthMetric(HealthMetrics.FileSystemEvent.BeforeEventGrouping, 1);
                        });
                        // Emits only the last event of each burst. For example, three events on
                        // one path arriving 50 ms apart yield only the third.
                        return fsEventGroup.Throttle(_processFSEventsLatency);
                    })
                    .Merge()
                    .Subscribe(fsEvent =>
                               {
                                   App.AddHealthMetric(HealthMetrics.FileSystemEvent.AfterEventGrouping, 1);
                                   // this is in event stream dispatch queue, don't block it.
                                   var fileEvent = GetFileSystemEvent(fsEvent);
                                   _eventSubject.OnNext(fileEvent);
                               },
                               e => App.WriteCrashLog(HealthMetrics.Crash.Transfer, e, nameof(ObservableFileSystemWatcher)));

            // Never emits anything, so subscribers to Errored receive no values.
            Errored = Observable.Never<string>();

            _eventStream.ScheduleWithRunLoop(CFRunLoop.Main, CFRunLoop.ModeDefault);
            _eventStream.Start();
        }

        public IObservable<FileSystemEvent> Changed => _eventSubject;

        public IObservable<string> Errored { get; private set; }

        /// <summary>
        /// Single throws unless exactly one path is being watched; the constructor passes exactly
        /// one.
        /// </summary>
        public string Path => _eventStream.PathsBeingWatched.Single();

        /// <summary>
        /// Stops and invalidates the stream before disposing it, and only then ends the Rx pipeline
        /// and the subject.
        /// </summary>
        public void Dispose()
        {
            _eventStream?.Stop();
            _eventStream?.Invalidate();
            _eventStream?.Dispose();
            _eventSubscription?.Dispose();
            _eventSubject?.Dispose();
        }

        /// <summary>
        /// Classifies an event with a fixed precedence. For the target, folder wins over file; for
        /// the change, removed wins over created, then renamed, then modified. Flags that combine
        /// ItemCreated and ItemModified therefore become Create. When no listed flag matches, the
        /// property keeps its default value.
        /// </summary>
        private FileSystemEvent GetFileSystemEvent(FSEvent fsEvent)
        {
            App.Logger.Verbose("Received event {0} for file path {1}", fsEvent.Flags, fsEvent.Path);

            var fileSystemEvent = new FileSystemEvent
                                  {
                                      FullPath = fsEvent.Path,
                                      Timestamp = DateTimeOffset.UtcNow,
                                      EventSource = EventSource.FileSystemWatcher
                                  };

            if ((fsEvent.Flags & FSEventStreamEventFlags.ItemIsDir) == FSEventStreamEventFlags.ItemIsDir)
            {
                fileSystemEvent.TargetType = TargetType.Folder;
            }

            else if ((fsEvent.Flags & FSEventStreamEventFlags.ItemIsFile) == FSEventStreamEventFlags.ItemIsFile)
            {
                fileSystemEvent.TargetType = TargetType.File;
            }

            if ((fsEvent.Flags & FSEventStreamEventFlags.ItemRemoved) == FSEventStreamEventFlags.ItemRemoved)
            {
                fileSystemEvent.ChangeType = ChangeType.Delete;
            }

            else if ((fsEvent.Flags & FSEventStreamEventFlags.ItemCreated) == FSEventStreamEventFlags.ItemCreated)
            {
                fileSystemEvent.ChangeType = ChangeType.Create;
            }

            else if ((fsEvent.Flags & FSEventStreamEventFlags.ItemRenamed) == FSEventStreamEventFlags.ItemRenamed)
            {
                // Checks the disk at processing time, so the outcome reflects where the item is
                // now rather than when the event was raised.
                var fileDoesNotExist = !File.Exists(fsEvent.Path) && !Directory.Exists(fsEvent.Path);
                var itemModified = fsEvent.Flags.HasFlag(FSEventStreamEventFlags.ItemFinderInfoMod) 
                                   || 
                                   fsEvent.Flags.HasFlag(FSEventStreamEventFlags.ItemXattrMod);

                if (fileDoesNotExist)
                {
                    // If the item was renamed and no longer exists in it's original location, we can assume it's been renamed/moved.
                    // rolling back to ChangeType.Delete when encountering item renamed and destination does not exist.
                    fileSystemEvent.ChangeType = ChangeType.Delete;
                }
                else if (itemModified)
                {
                    fileSystemEvent.ChangeType = ChangeType.Modify;
                }
                else
                {
                    fileSystemEvent.ChangeType = ChangeType.Rename;
                }
            }

            else if ((fsEvent.Flags & FSEventStreamEventFlags.ItemModified) == FSEventStreamEventFlags.ItemModified
                     || (fsEvent.Flags & FSEventStreamEventFlags.ItemInodeMetaMod) == FSEventStreamEventFlags.ItemInodeMetaMod)
            {
                fileSystemEvent.ChangeType = ChangeType.Modify;
            }

            // Metrics are recorded per change type, pivoted separately for folders and for files;
            // an event with neither target type is not counted.
            if (fileSystemEvent.TargetType == TargetType.Folder)
            {
                App.AddHealthMetricWithPivot(HealthMetrics.FileSystemFolderEvent.ChangeType, fileSystemEvent.ChangeType, 1);
            }

            if (fileSystemEvent.TargetType == TargetType.File)
            {
                App.AddHealthMetricWithPivot(HealthMetrics.FileSystemFileEvent.ChangeType, fileSystemEvent.ChangeType, 1);
            }

            return fileSystemEvent;
        }
    }
}
