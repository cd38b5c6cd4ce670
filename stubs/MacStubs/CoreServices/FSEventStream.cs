// Stands in for Xamarin.Mac CoreServices.FSEventStream, CoreServices (macOS file events): a FileSystemWatcher per path; changes are gathered for the latency and raised as one Events batch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using Foundation;
using CoreFoundation;

namespace CoreServices
{
    public class FSEventStream : IDisposable
    {
        readonly List<FileSystemWatcher> _watchers = new List<FileSystemWatcher>();
        readonly List<FSEvent> _pending = new List<FSEvent>();
        readonly TimeSpan _latency;
        Timer _flush;
        ulong _lastId;
        bool _invalid;
        /// <summary>
        /// The create flags are kept but ignored: item-level events come whether or not FileEvents
        /// is set, unlike FSEvents, which otherwise reports changed folders only.
        /// </summary>
        public FSEventStream(string[] pathsToWatch, TimeSpan latency, FSEventStreamCreateFlags flags) { PathsBeingWatched = pathsToWatch; _latency = latency; Flags = flags; }
        public string[] PathsBeingWatched { get; }
        public FSEventStreamCreateFlags Flags { get; }
        public event FSEventStreamEventsHandler Events;
        /// <summary>
        /// Does nothing in this stub: batches are raised on a timer thread, not on the scheduled
        /// run loop as FSEvents does.
        /// </summary>
        public void ScheduleWithRunLoop(CFRunLoop runLoop, NSString runLoopMode) { }
        public void ScheduleWithRunLoop(CFRunLoop runLoop) { }
        public bool Start()
        {
            foreach (var path in PathsBeingWatched)
            {
                if (!Directory.Exists(path)) continue;
                var w = new FileSystemWatcher(path) { IncludeSubdirectories = true, NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.Size | NotifyFilters.Attributes | NotifyFilters.CreationTime };
                // A new folder is watched a moment after it appears: what was written in it by then is told too.
                w.Created += (s, e) => { Add(e.FullPath, FSEventStreamEventFlags.ItemCreated); if (Directory.Exists(e.FullPath)) try { foreach (var p in Directory.EnumerateFileSystemEntries(e.FullPath, "*", SearchOption.AllDirectories)) Add(p, FSEventStreamEventFlags.ItemCreated); } catch (IOException) { } };
                w.Deleted += (s, e) => Add(e.FullPath, FSEventStreamEventFlags.ItemRemoved, Kind(e.FullPath, true));
                w.Changed += (s, e) => Add(e.FullPath, FSEventStreamEventFlags.ItemModified);
                w.Renamed += (s, e) => { Add(e.OldFullPath, FSEventStreamEventFlags.ItemRenamed, Kind(e.FullPath, false)); Add(e.FullPath, FSEventStreamEventFlags.ItemRenamed); };
                w.EnableRaisingEvents = true;
                _watchers.Add(w);
            }
            return _watchers.Count > 0;
        }
        static FSEventStreamEventFlags Kind(string path, bool gone) => Directory.Exists(path) ? FSEventStreamEventFlags.ItemIsDir : gone ? FSEventStreamEventFlags.ItemIsFile : File.Exists(path) ? FSEventStreamEventFlags.ItemIsFile : 0;
        void Add(string path, FSEventStreamEventFlags flag, FSEventStreamEventFlags? kind = null)
        {
            lock (_pending)
            {
                if (_invalid) return;
                _pending.Add(new FSEvent(++_lastId, path, flag | (kind ?? Kind(path, false))));
                _flush ??= new Timer(_ => Flush(), null, _latency, Timeout.InfiniteTimeSpan);
            }
        }
        /// <summary>Raises what gathered since the last batch.</summary>
        public void FlushSync() => Flush();
        /// <summary>
        /// Raises the batch on the calling thread before returning here, just as FlushSync does.
        /// </summary>
        public void FlushAsync() => Flush();
        void Flush()
        {
            FSEvent[] events;
            lock (_pending) { events = _pending.ToArray(); _pending.Clear(); _flush?.Dispose(); _flush = null; }
            if (events.Length > 0) Events?.Invoke(this, new FSEventStreamEventsArgs(events));
        }
        /// <summary>No batch is raised once stopped: what gathered is dropped.</summary>
        public void Stop() { foreach (var w in _watchers) w.EnableRaisingEvents = false; lock (_pending) { _pending.Clear(); _flush?.Dispose(); _flush = null; } }
        public void Invalidate() { lock (_pending) _invalid = true; Stop(); foreach (var w in _watchers) w.Dispose(); _watchers.Clear(); }
        public void Dispose() => Invalidate();
    }
}
