using System;
using System.Reactive.Linq;
using AppKit;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Thumbnails;
using Amazon.CloudDrive.Services.Weblab;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Thumbnail provider that uses the native thumbnail generator to generate thumbnails and caches them for future use
    /// </summary>
    public class LocalThumbnailProvider : BaseThumbnailProvider<NSImage>, IThumbnailProvider<NSImage>
    {
        private readonly IObservable<ICloudDriveEvent> _cloudDriveEvents;
        private readonly ISchedulers _schedulers;

        protected override void CreateEmptyThumbnail()
        {
            // NSImage.CreateWithRepresentations is obsolete in MacOS Sonoma so we create a NSImage with the next best option.
            _emptyThumbnail = new NSImage();
        }

        /// <summary>
        /// Thumbnail provider that uses the native thumbnail generator to generate thumbnails and caches them for future use
        /// </summary>
        [UsedImplicitly]
        public LocalThumbnailProvider(
            IThumbnailGenerator<NSImage> thumbnailGenerator,
            IObservable<ICloudDriveEvent> cloudDriveEvents,
            ISchedulers schedulers,
            IEventService eventService,
            IAppSettings appSettings,
            IRemoteExperimentHelper remoteExperimentHelper) : base(eventService, appSettings, thumbnailGenerator)
        {
            if (thumbnailGenerator == null) throw new ArgumentNullException(nameof(thumbnailGenerator));

            _cloudDriveEvents = cloudDriveEvents ?? throw new ArgumentNullException(nameof(cloudDriveEvents));
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));

            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (remoteExperimentHelper == null) throw new ArgumentNullException(nameof(remoteExperimentHelper));

            CreateEmptyThumbnail();

            // Only under treatment "T1" does this provider listen for generation-finished events.
            // Without that subscription, nothing shown here adds generated thumbnails to the
            // cache.
            if (remoteExperimentHelper.GetTreatment(appSettings.EnableThumbnailsForUploadsTab) == "T1")
            {
                // Subscribe to the thumbnail generation finished event to update our thumbnail cache
                WireEvents();
            }
        }

        private void WireEvents()
        {
            // ObserveOn runs the cache update and the ready callback on the main thread scheduler.
            // The subscription is tied to _scope.
            _cloudDriveEvents.OfType<ThumbnailGenerationFinishedEvent<NSImage>>()
                .ObserveOn(_schedulers.MainThreadScheduler)
                .Subscribe(e =>
                {
                    AddThumbnailToCache(e.Path, e.Thumbnail);
                    OnThumbnailReady();
                })
                .WithScope(_scope);
        }

        public bool TryGetThumbnail(string path, out NSImage thumbnail)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            // The out value is set before any return, so callers get the shared empty image
            // whenever the result is false.
            thumbnail = _emptyThumbnail;

            // A null path throws, but an empty or whitespace path just returns false and never
            // requests generation.
            if (string.IsNullOrWhiteSpace(path)) return false;

            lock (_cacheLock)
            {
                if (_thumbnailCache.TryGetValue(path, out NSImage? cachedThumbnail))
                {
                    thumbnail = cachedThumbnail;

                    // A cached empty image still counts as a hit. It returns false and is not
                    // requested again.
                    return cachedThumbnail.HasContent();
                }
            }

            // This runs only on a miss, after the lock is released. The result is false now, so
            // the caller has to ask again later.
            RequestThumbnailGeneration(path);

            return false;
        }

        protected override void AddThumbnailToCache(string path, NSImage thumbnail)
        {
            // A null or empty path or a null image is ignored. Whitespace-only paths are still
            // cached.
            if (string.IsNullOrEmpty(path) || thumbnail is null)
            {
                return;
            }

            lock (_cacheLock)
            {
                // Check if the item already exists in the cache
                if (_thumbnailCache.ContainsKey(path))
                {
                    // Update the thumbnail
                    _thumbnailCache[path] = thumbnail;
                    // An update does not re-enqueue the path, so eviction follows first insertion,
                    // not the latest update.
                    return;
                }

                _thumbnailCache.Add(path, thumbnail);
                _thumbnailCacheOrder.Enqueue(path);

                // If at capacity, remove the oldest item
                if (_thumbnailCache.Count > _maxItemsInCache)
                {
                    RemoveOldestCacheItem();
                }
            }
        }
    }
}
