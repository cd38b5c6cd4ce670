/*
 * Mirrors the photo and video counts and byte totals from the cloud drive database as
 * change-notifying properties. Refresh reloads all four values under a lock, and IsRefreshing is
 * set for the duration of the reload. Clear zeroes the values and is also run on disposal.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.CloudDrive;
using ReactiveUI;

namespace Amazon.CloudDrive.Infrastructure.Stats
{
    public class CloudStats : ReactiveLiteObject, ICloudStats
    {
        private readonly object _statsLock;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private int _photosCount;
        private long _photosBytes;
        private int _videosCount;
        private long _videosBytes;
        private bool _isRefreshing;

        public CloudStats(ICloudDriveDatabase cloudDriveDatabase)
        {
            _statsLock = new object();
            // IsRefreshing starts as true, so observers see a refreshing state until the first
            // Refresh finishes.
            _isRefreshing = true;
            _cloudDriveDatabase = cloudDriveDatabase;
        }

        public int PhotosCount
        {
            get => _photosCount;
            set => this.RaiseAndSetIfChanged(ref _photosCount, value);
        }

        public long PhotosBytes
        {
            get => _photosBytes;
            set => this.RaiseAndSetIfChanged(ref _photosBytes, value);
        }

        public int VideosCount
        {
            get => _videosCount;
            set => this.RaiseAndSetIfChanged(ref _videosCount, value);
        }
        public long VideosBytes
        {
            get => _videosBytes;
            set => this.RaiseAndSetIfChanged(ref _videosBytes, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => this.RaiseAndSetIfChanged(ref _isRefreshing, value);
        }

        /// <summary>
        /// Clear neither takes _statsLock nor changes IsRefreshing.
        /// </summary>
        public void Clear()
        {
            PhotosCount = 0;
            PhotosBytes = 0;
            VideosCount = 0;
            VideosBytes = 0;
        }

        public void Refresh()
        {
            // The lock stops concurrent refreshes from interleaving their four property writes.
            lock (_statsLock)
            {
                try
                {
                    IsRefreshing = true;
                    CloudStatsValue statsValue = _cloudDriveDatabase.GetStats();
                    PhotosCount = statsValue.PhotosCount;
                    PhotosBytes = statsValue.PhotosBytes;
                    VideosCount = statsValue.VideosCount;
                    VideosBytes = statsValue.VideosBytes;
                }
                finally
                {
                    // The flag is reset even if GetStats throws; the exception still reaches the
                    // caller.
                    IsRefreshing = false;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            Clear();
            base.Dispose(disposing);
        }
    }
}
