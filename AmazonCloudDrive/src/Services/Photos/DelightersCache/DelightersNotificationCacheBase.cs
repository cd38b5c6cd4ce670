/*
 * Shared base for notification caches that also own thumbnail files. Subclasses supply the storage
 * through Save, TryGet, GetCachedThumbnailPaths and InnerPurge. Purge ties them together: it
 * deletes the listed thumbnails on a worker thread, logs how many went, and only then calls
 * InnerPurge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.Photos.DelightersCache
{
    public abstract class DelightersNotificationCacheBase<T> : IDelightersNotificationCache<T>
        where T : PopupNotificationCenter.INotification
    {
        private readonly IThumbnailService _thumbnailService;
        private readonly ILogger _logger;

        public abstract void Save(T notification);
        public abstract bool TryGet([CanBeNull] out T notification);
        public abstract IEnumerable<string> GetCachedThumbnailPaths();
        protected abstract void InnerPurge();

        protected DelightersNotificationCacheBase(ICustomerSettings customerSettings, IThumbnailService thumbnailService,
            ILogger logger)
        {
            CustomerSettings = customerSettings;
            _thumbnailService = thumbnailService;
            _logger = logger;
        }

        protected ICustomerSettings CustomerSettings { get; }

        public async Task Purge()
        {
            // The paths are read before InnerPurge runs; keep that order if InnerPurge clears what
            // GetCachedThumbnailPaths reads. The sequence is enumerated twice, once by Count and
            // once by DeleteThumbnails, so a lazy sequence is evaluated twice.
            var paths = GetCachedThumbnailPaths();
            var pathsCount = paths.Count();

            await Task.Run(() =>
            {
                var count = _thumbnailService.DeleteThumbnails(paths);
                _logger.Information($"Number of thumbnails deleted {count} out of {pathsCount}");
            }).ObserveFaults()
                .ConfigureAwait(false);

            InnerPurge();
        }
    }
}
