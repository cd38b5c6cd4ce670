/*
 * Manages locally cached photo thumbnails: it downloads them from the cloud drive service, checks
 * cached files by their image signatures, and deletes them one at a time, through a batched queue,
 * or by an age-based sweep. GetThumbnail is the single download path, and the other download
 * methods reach it. GetSmartCroppedThumbnail works out a crop box before calling it, either from a
 * focal box supplied by the photos service or from a fixed fallback crop. GetAlbumCovers returns
 * cover records at once and fills in their file paths in the background, then announces them with
 * an event. Start runs an expiry sweep and schedules repeats on the timer, and Stop cancels the
 * schedule.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.CloudDrive;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.Services.Settings;
using Amazon.CloudDrive.Workers;
using DynamicData;
using JetBrains.Annotations;
using Serilog;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive.Services.Photos
{
    /// <summary>
    /// Serves as both the thumbnail service and a background worker whose Start and Stop control
    /// only the periodic expiry sweep.
    /// </summary>
    public class ThumbnailWorker : IThumbnailService, IWorker
    {
        /// <summary>
        /// Passed as the fit argument on every thumbnail download request.
        /// </summary>
        private const string ThumbnailClipFit = "clip";

        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly IFileSystem _fileSystem;
        private readonly ICloudDriveService _cloudDriveService;
        private readonly IEventService _eventService;
        private readonly IPhotosService _photosService;
        /// <summary>
        /// Queued paths waiting for batched deletion; the set itself is also the lock object for
        /// every access to it.
        /// </summary>
        private readonly HashSet<string> _pathsForDeletion;
        private readonly TickTockTimer _timer;
        private readonly IAppSettings _appSettings;
        private readonly IFileSystemWalker _fileSystemWalker;
        private readonly ILogger _logger;

        /// <summary>
        /// Set by Start and cleared by Stop, so it is null whenever no expiry schedule is running.
        /// </summary>
        private IDisposable _timerSubscription;

        public ThumbnailWorker(
            ICloudDriveDatabase cloudDriveDatabase,
            IFileSystem fileSystem,
            ICloudDriveService cloudDriveService,
            IPhotosService photosService,
            IEventService eventService,
            IAppSettings appSettings,
            IFileSystemWalker fileSystemWalker,
            ILogger logger,
            TickTockTimer timer)
        {
            if (cloudDriveDatabase == null) { throw new ArgumentNullException("cloudDriveDatabase", "[NullGuard] cloudDriveDatabase is null."); }
            if (fileSystem == null) { throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null."); }
            if (cloudDriveService == null) { throw new ArgumentNullException("cloudDriveService", "[NullGuard] cloudDriveService is null."); }
            if (photosService == null) { throw new ArgumentNullException("photosService", "[NullGuard] photosService is null."); }
            if (eventService == null) { throw new ArgumentNullException("eventService", "[NullGuard] eventService is null."); }
            if (appSettings == null) { throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null."); }
            if (fileSystemWalker == null) { throw new ArgumentNullException("fileSystemWalker", "[NullGuard] fileSystemWalker is null."); }
            if (logger == null) { throw new ArgumentNullException("logger", "[NullGuard] logger is null."); }
            if (timer == null) { throw new ArgumentNullException("timer", "[NullGuard] timer is null."); }

            _cloudDriveDatabase = cloudDriveDatabase;
            _fileSystem = fileSystem;
            _cloudDriveService = cloudDriveService;
            _photosService = photosService;
            _eventService = eventService;
            _appSettings = appSettings;
            _fileSystemWalker = fileSystemWalker;

            _timer = timer;
            _logger = logger;

            _pathsForDeletion = new HashSet<string>();
        }

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.Thumbnail;
        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.Thumbnail;
        public Action<Exception> UnhandledException { get; set; }

        /// <summary>
        /// A file counts as valid only if it exists, is at least 8 bytes long, and either starts
        /// with a PNG signature or starts with a JPEG signature and ends with the JPEG end marker.
        /// A file whose header matches neither format is rejected.
        /// </summary>
        public bool IsThumbnailValid(string thumbnailPath)
        {
            if (thumbnailPath == null) { throw new ArgumentNullException("thumbnailPath", "[NullGuard] thumbnailPath is null."); }

            if (!_fileSystem.Exists(thumbnailPath))
            {
                return false;
            }

            using (var stream = File.OpenRead(thumbnailPath))
            {
                // Files under 8 bytes cannot hold a complete header, so they are rejected before
                // anything is read.
                if (stream.Length < 8)
                {
                    return false;
                }

                var headerBuffer = new byte[8];
                stream.Read(headerBuffer, 0, headerBuffer.Length);

                // A JPEG that was cut off while being written has a valid header but lacks the
                // final two-byte end marker, so the last two bytes are checked as well.
                if (headerBuffer.IsJpegHeader())
                {
                    var trailerBuffer = new byte[2];
                    stream.Seek(stream.Length - trailerBuffer.Length, SeekOrigin.Begin);
                    stream.Read(trailerBuffer, 0, trailerBuffer.Length);

                    return trailerBuffer.IsJpegTrailer();
                }

                // PNG files are judged by their header alone, with no check of the trailer.
                return headerBuffer.IsPngHeader();
            }
        }

        /// <summary>
        /// Returns covers built from the database records straight away; their ThumbnailPath values
        /// are filled in later by the background download, and callers learn the paths from the
        /// published AlbumCoversReadyEvent rather than from this return value.
        /// </summary>
        public Cover[] GetAlbumCovers(string albumNodeId)
        {
            if (albumNodeId == null) { throw new ArgumentNullException("albumNodeId", "[NullGuard] albumNodeId is null."); }

            Cover[] albumCovers = Cover.CreateCovers(_cloudDriveDatabase.GetCovers(albumNodeId).ToArray());
            try
            {
                // NOTE: intentionally not await
                _ = DownloadAlbumCoverThumbnailsAsync(albumNodeId, albumCovers);

                // The success metric means the background download was started, not that it
                // finished.
                App.AddHealthMetricWithPivot(HealthMetrics.Thumbnails.Loaded, Pivots.Attempt.Success);
            }
            catch (Exception ex)
            {
                App.AddHealthMetricWithPivot(HealthMetrics.Thumbnails.Loaded, Pivots.Attempt.Failed);
                App.Logger.Error(ex, "Failed to download and load album cover thumbnails for album: " + albumNodeId);
            }

            return albumCovers ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.Photos.Cover[] Amazon.CloudDrive.Services.Photos.ThumbnailWorker::GetAlbumCovers(System.String)' is null.");
        }

        /// <summary>
        /// Downloads one thumbnail and writes it to thumbnailPath, overwriting any existing file
        /// there, then returns that path. When no path is given, one is built from nodeId and
        /// viewBox. A non-success response or a missing body throws an HTTP response exception
        /// before any file is created, and no Failed metric is recorded in that case.
        /// </summary>
        public async Task<string> GetThumbnail(
            string nodeId,
            [CanBeNull] string ownerId,
            string viewBox,
            string cropOffset = null,
            string cropSize = null,
            string thumbnailPath = null)
        {
            if (nodeId == null) { throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null."); }
            if (viewBox == null) { throw new ArgumentNullException("viewBox", "[NullGuard] viewBox is null."); }

            if (string.IsNullOrEmpty(thumbnailPath))
            {
                thumbnailPath = CreateDefaultPath(nodeId, viewBox);
            }

            App.AddHealthMetricWithPivot(HealthMetrics.Thumbnails.Thumbnail, Pivots.Attempt.Attempt);
            var response = await _cloudDriveService.DownloadThumbnail(nodeId, ownerId, viewBox, ThumbnailClipFit, cropOffset, cropSize).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode || response.Data == null)
            {
                throw new AmazonHttpResponseException(response);
            }

            try
            {
                using (var thumbnailStream = response.Data)
                {
                    // File.Create truncates an existing file, so a failed copy can leave a partial
                    // file behind, which IsThumbnailValid would then reject.
                    using (var destinationStream = File.Create(thumbnailPath))
                    {
                        await thumbnailStream.CopyToAsync(destinationStream).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                App.AddHealthMetricWithPivot(HealthMetrics.Thumbnails.Thumbnail, Pivots.Attempt.Failed);
                App.Logger.Error(ex, "Failed to download thumbnail to " + thumbnailPath);
                throw;
            }

            App.AddHealthMetricWithPivot(HealthMetrics.Thumbnails.Thumbnail, Pivots.Attempt.Success);
            return thumbnailPath ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.String> Amazon.CloudDrive.Services.Photos.ThumbnailWorker::GetThumbnail(System.String,System.String,System.String,System.String,System.String,System.String)' is null.");
        }

        /// <summary>
        /// Builds the cache path from the node id and the view box, with commas replaced by
        /// underscores. For example, node "abc" with view box "300,200" maps to "abc_300_200.jpeg"
        /// under the thumbnail folder.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static string CreateDefaultPath(string nodeId, string viewBox)
        {
            if (nodeId == null) { throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null."); }
            if (viewBox == null) { throw new ArgumentNullException("viewBox", "[NullGuard] viewBox is null."); }

            return Path.Combine(Constants.ThumbnailPath, $"{nodeId}_{viewBox.Replace(',', '_')}.jpeg") ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.Photos.ThumbnailWorker::CreateDefaultPath(System.String,System.String)' is null.");
        }

        /// <summary>
        /// Returns how many paths were deleted. A null or empty path counts as deleted, and a path
        /// whose delete throws is logged and skipped, so one bad path does not stop the rest.
        /// </summary>
        public int DeleteThumbnails(IEnumerable<string> thumbnailPaths)
        {
            if (thumbnailPaths == null) { throw new ArgumentNullException("thumbnailPaths", "[NullGuard] thumbnailPaths is null."); }

            var deletedItems = 0;

            foreach (var thumbnailPath in thumbnailPaths)
            {
                try
                {
                    deletedItems += DeleteThumbnail(thumbnailPath) ? 1 : 0;
                }
                catch (Exception ex)
                {
                    _logger.Error($"Failed to delete {thumbnailPath}: {ex.Message}");
                }
            }

            return deletedItems;
        }

        /// <summary>
        /// Builds a crop from the service's focal-box data when the collage request succeeds and
        /// image dimensions come back. Otherwise it falls back to PerformMiracleCrop, which
        /// receives whatever content properties were returned and may be null.
        /// </summary>
        public async Task GetSmartCroppedThumbnail(string nodeId, [CanBeNull] string ownerId, double viewBoxWidth, double viewBoxHeight, string thumbnailPath = null)
        {
            if (nodeId == null) { throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null."); }

            var collageResponse = await _photosService.CreateCollageNarrative(new[] { nodeId }).ConfigureAwait(false);
            var photoNarrative = collageResponse.Data?.Collage?.Nodes?.FirstOrDefault();

            var focalBox = photoNarrative?.FocalBox;
            var contentProperties = photoNarrative?.NodeInfo?.ContentProperties;

            // Width.Value and Height.Value assume the returned image properties carry both
            // dimensions.
            if (collageResponse.IsSuccessStatusCode && contentProperties?.Image != null)
            {
                var cropInfo = GetCropInfoUsingFocalbox(contentProperties.Image.Width.Value, contentProperties.Image.Height.Value, viewBoxWidth, viewBoxHeight, focalBox);
                await GetThumbnail(nodeId, ownerId, $"{viewBoxWidth},{viewBoxHeight}", $"{cropInfo.CropOffsetLeft},{cropInfo.CropOffsetTop}", $"{cropInfo.Width},{cropInfo.Height}", thumbnailPath).ConfigureAwait(false);
            }
            else
            {
                await PerformMiracleCrop(nodeId, ownerId, viewBoxWidth, viewBoxHeight, contentProperties, thumbnailPath).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Deletes every queued path and then empties the queue. Failed deletions are only logged,
        /// so those paths are not retried.
        /// </summary>
        public void FlushPathsForDeletion()
        {
            lock (_pathsForDeletion)
            {
                foreach (var path in _pathsForDeletion)
                {
                    try
                    {
                        var isSuccess = DeleteThumbnail(path);
                        var displayStr = isSuccess ? "success" : "failed";
                        _logger.Information("Deleting queued path " + path + ": " + displayStr);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"Failed to delete {path}: {ex.Message}");
                    }
                }

                _pathsForDeletion.Clear();
            }
        }

        /// <summary>
        /// Paths that do not exist are ignored, and a path already in the queue is not added twice.
        /// Once the queue reaches MaxThumbnailsPathsForDeletionCount, it is flushed at once on the
        /// calling thread.
        /// </summary>
        public void AddPathForDeletion(string path)
        {
            if (path == null) { throw new ArgumentNullException("path", "[NullGuard] path is null."); }

            if (!_fileSystem.Exists(path))
            {
                return;
            }

            lock (_pathsForDeletion)
            {
                if (_pathsForDeletion.Contains(path))
                {
                    return;
                }

                _pathsForDeletion.Add(path);

                if (_pathsForDeletion.Count >= _appSettings.MaxThumbnailsPathsForDeletionCount)
                {
                    _logger.Information("Max queued paths count reached");
                    // The lock here is re-entrant for the same thread, so FlushPathsForDeletion
                    // can take it again while this method still holds it.
                    FlushPathsForDeletion();
                }
            }
        }

        /// <summary>
        /// Uses the service-supplied image dimensions if present and otherwise the database record.
        /// Only images that are strictly taller than wide and larger than the view box in both
        /// directions get a crop; every other case requests an uncropped thumbnail.
        /// </summary>
        private async Task PerformMiracleCrop(string nodeId, [CanBeNull] string ownerId, double viewBoxWidth, double viewBoxHeight, [CanBeNull] ContentProperties contentProperties, [CanBeNull] string thumbnailPath)
        {
            var nodeImageRecord = contentProperties?.Image ?? _cloudDriveDatabase.GetImageRecord(nodeId);
            var width = nodeImageRecord?.Width ?? 0;
            var height = nodeImageRecord?.Height ?? 0;

            if (nodeImageRecord == null || width >= height || width <= viewBoxWidth || height <= viewBoxHeight)
            {
                await GetThumbnail(nodeId, ownerId, $"{viewBoxWidth},{viewBoxHeight}", null, null, thumbnailPath).ConfigureAwait(false);
            }
            else
            {
                // For example, a 1000x2000 image gives a top offset of 500 and a crop height of
                // (2000-500)*0.75 = 1125. The crop therefore covers the full width and rows 500
                // through 1625.
                var cropOffsetTop = Convert.ToInt32(height * 0.25f);
                var cropHeight = Convert.ToInt32((height - cropOffsetTop) * 0.75f);
                await GetThumbnail(nodeId, ownerId, $"{viewBoxWidth},{viewBoxHeight}", $"0,{cropOffsetTop}", $"{width},{cropHeight}", thumbnailPath).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the largest crop with the view box's aspect ratio that fits the image,
        /// positioned around the focal box when there is one and centred otherwise.
        /// </summary>
        private CropInfo GetCropInfoUsingFocalbox(int imageWidth, int imageHeight, double viewBoxWidth, double viewBoxHeight, FocalBox focalBox)
        {
            var cropInfo = new CropInfo();

            // Square images take the portrait branch.
            var portrait = imageWidth <= imageHeight;
            var viewBoxAspectRatio = viewBoxWidth / viewBoxHeight;

            // calculate the crop size for the viewBox
            if (portrait)
            {
                // For example, a 1000x2000 image with a 300x200 view box (ratio 1.5) gets a
                // 1000x666 crop, because the integer cast truncates.
                cropInfo.Width = imageWidth;
                cropInfo.Height = (int)(cropInfo.Width / viewBoxAspectRatio);
            }
            else
            {
                cropInfo.Height = imageHeight;
                cropInfo.Width = (int)(cropInfo.Height * viewBoxAspectRatio);

                // not always fits, e.g. panoramic pictures, where w/h>4
                if (cropInfo.Width > imageWidth)
                {
                    // For example, a 1200x1000 image with a 400x200 view box (ratio 2) first gets
                    // a width of 2000, which exceeds 1200, so the crop becomes 1200x600.
                    cropInfo.Width = imageWidth;
                    cropInfo.Height = (int)(cropInfo.Width / viewBoxAspectRatio);
                }
            }

            // set the crop offset and adjust for the focal point
            if (focalBox != null)
            {
                // CropInfo is a struct, so it is passed by ref; without ref the helpers would
                // change only a copy.
                AddFocalBoxCropInfoOffset(ref cropInfo, imageWidth, imageHeight, focalBox, portrait);
            }
            else
            {
                AddCenteredCropOffset(ref cropInfo, imageWidth, imageHeight);
            }

            return cropInfo;
        }

        /// <summary>
        /// Centres the crop on both axes. For example, a 1000x666 crop in a 1000x2000 image gets
        /// left 0 and top (2000-666)/2 = 667.
        /// </summary>
        private static void AddCenteredCropOffset(ref CropInfo cropInfo, int originalImageWidth, int originalImageHeight)
        {
            cropInfo.CropOffsetLeft = (originalImageWidth - cropInfo.Width) / 2;
            cropInfo.CropOffsetTop = (originalImageHeight - cropInfo.Height) / 2;
        }

        /// <summary>
        /// Sets only one offset: top for portrait images and left for landscape ones. The other
        /// offset stays at its default of zero.
        /// </summary>
        private static void AddFocalBoxCropInfoOffset(ref CropInfo cropInfo, int imageWidth, int imageHeight, FocalBox focalBox, bool portrait = false)
        {
            const float extentsPaddingPercent = 20;
            const float extraPaddingRatio = extentsPaddingPercent / 100;

            // The focal box's right and bottom edges are pushed outward by 20% of its size, so the
            // crop keeps some margin beyond the subject.
            var fbLeft = imageWidth * focalBox.LeftRatio;
            var fbTop = imageHeight * focalBox.TopRatio;
            var fbRight = fbLeft + imageWidth * focalBox.WidthRatio * (1 + extraPaddingRatio);
            var fbBottom = fbTop + imageHeight * focalBox.HeightRatio * (1 + extraPaddingRatio);

            // The preferred offset is capped at 25% of the height for portrait images and 10% of
            // the width for landscape ones.
            var topCropMax = Convert.ToInt32(imageHeight * 0.25f);
            var leftCropMax = Convert.ToInt32(imageWidth * 0.10f);

            if (portrait)
            {
                // ideally, the crop box is this many pixels above the top of the focal box
                var topIdeal = (uint)(fbTop * (1 - extraPaddingRatio));

                // set the crop to start at the ideal top, or 25% of the height, whichever is lower (and not higher!)
                cropInfo.CropOffsetTop = (int)Math.Min(topIdeal, topCropMax);

                // calculate how far the crop would extend past the bottom of the focal box
                var bottomExtra = (int)(fbBottom - (cropInfo.CropOffsetTop + cropInfo.Height));

                // if it is cutting off the extents, then allow the crop to be lower than the 25% threshold
                if (bottomExtra > 0)
                {
                    // Worked example: a 1000x2000 image with a 1000x666 crop, TopRatio 0.5 and
                    // HeightRatio 0.3 gives fbTop 1000 and fbBottom 1000+720 = 1720. The ideal top
                    // is 800, which is capped to 500, and bottomExtra is 1720-1166 = 554, so the
                    // final top offset is 1054.
                    cropInfo.CropOffsetTop += bottomExtra;
                }
            }
            else
            {
                // the rest is basically the same as the previous block, except on the left side of the image, 
                // and without the extra bottom cut off check

                var leftIdeal = (uint)(fbLeft * (1 - extraPaddingRatio));
                cropInfo.CropOffsetLeft = (int)Math.Min(leftIdeal, leftCropMax);
                var rightExtra = (int)(fbRight - (cropInfo.CropOffsetLeft + cropInfo.Width));

                if (rightExtra > 0)
                {
                    // This shifts the crop right until its right edge reaches the padded right
                    // edge of the focal box.
                    cropInfo.CropOffsetLeft += rightExtra;
                }
            }
        }

        /// <summary>
        /// A null or empty path is reported as deleted without touching the file system.
        /// </summary>
        private bool DeleteThumbnail(string thumbnailPath)
        {
            return string.IsNullOrEmpty(thumbnailPath) || _fileSystem.Delete(thumbnailPath);
        }

        /// <summary>
        /// Fills in ThumbnailPath on the same cover objects that GetAlbumCovers returned and then
        /// publishes them. An empty album publishes an empty-album event immediately.
        /// </summary>
        private async Task DownloadAlbumCoverThumbnailsAsync(string albumNodeId, Cover[] albumCovers)
        {
            if (albumCovers.Length == 0)
            {
                _eventService.Publish(new AlbumCoversReadyEvent(albumNodeId, Cover.AsEmptyAlbum()));
                return;
            }

            App.AddHealthMetricWithPivot(HealthMetrics.Thumbnails.Cover, Pivots.Attempt.Attempt);
            // optimistic
            var albumSuccess = true;
            try
            {
                foreach (var albumCover in albumCovers)
                {
                    // A cached file that passes the signature check is reused without being
                    // downloaded again.
                    if (IsThumbnailValid(albumCover.ExpectedPath))
                    {
                        albumCover.ThumbnailPath = albumCover.ExpectedPath;
                        continue;
                    }

                    await GetThumbnail(
                            nodeId: albumCover.NodeId,
                            ownerId: albumCover.OwnerId,
                            viewBox: albumCover.CoverType.ThumbnailSize(),
                            cropOffset: null,
                            cropSize: null,
                            thumbnailPath: albumCover.ExpectedPath)
                        .ConfigureAwait(false);

                    albumCover.ThumbnailPath = albumCover.ExpectedPath;
                }
            }
            catch (Exception ex)
            {
                App.AddHealthMetricWithPivot(HealthMetrics.Thumbnails.Cover, Pivots.Attempt.Failed);
                App.Logger.Error(ex, "Failed to download one or more cover thumbnails for node " + albumNodeId);
                // Pessimistic
                albumSuccess = false;
            }
            finally
            {
                // After any failure the loop stops and no event is published, even though covers
                // handled earlier keep the paths already set on them.
                if (albumSuccess)
                {
                    App.AddHealthMetricWithPivot(HealthMetrics.Thumbnails.Cover, Pivots.Attempt.Success);
                    _eventService.Publish(new AlbumCoversReadyEvent(albumNodeId, albumCovers));
                }
            }
        }

        /// <summary>
        /// Starts an expiry sweep without awaiting it, then schedules further sweeps on the timer
        /// and reports success at once.
        /// </summary>
        public Task<bool> Start()
        {
            DeleteExpiredThumbnails(Constants.ThumbnailPath, _appSettings.DeleteThumbnailsInDays);
            // Each tick runs the sweep on the thread pool, so a slow walk of the folder does not
            // block the timer callback.
            _timerSubscription = _timer.TickEvery(() => TimeSpan.FromDays(_appSettings.DeleteThumbnailsInDays), dto =>
            {
                Task.Run(() => DeleteExpiredThumbnails(Constants.ThumbnailPath, _appSettings.DeleteThumbnailsInDays)).ObserveFaults();
            });
            return Task.FromResult(true) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.Photos.ThumbnailWorker::Start()' is null.");
        }

        private async Task DeleteExpiredThumbnails(string path, int deleteInDays)
        {
            var walkedFiles = await _fileSystemWalker.Walk(path).ConfigureAwait(false);
            // Keeps entries whose modified date is at least deleteInDays old and leaves out the
            // root folder itself. For example, with 7 days, anything last modified a week or more
            // before now is deleted.
            var fileSystemObjectsToBeDeleted = walkedFiles.Where(fso => fso.FileSystemObject != null && fso.FileSystemObject.ModifiedDate <= DateTimeOffset.Now.AddDays(-deleteInDays) && !fso.FsoPath.Equals(path, StringComparison.Ordinal)).Select(fso => fso.FsoPath);
            var deleteCount = DeleteThumbnails(fileSystemObjectsToBeDeleted);
            App.Logger.Information($"Successfully deleted {deleteCount} expired thumbnails out of {fileSystemObjectsToBeDeleted.Count()}");
        }

        /// <summary>
        /// Disposes the timer subscription if one exists. The null-conditional call means calling
        /// Stop before Start, or calling it twice, does nothing more.
        /// </summary>
        public Task<bool> Stop()
        {
            _timerSubscription?.Dispose();
            _timerSubscription = null;
            return Task.FromResult(true) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.Photos.ThumbnailWorker::Stop()' is null.");
        }

        /// <summary>
        /// Holds a crop size and offset in source-image pixels; the fields are formatted as
        /// "left,top" and "width,height" in the download request.
        /// </summary>
        private struct CropInfo
        {
            public int Width;
            public int Height;
            public int CropOffsetTop;
            public int CropOffsetLeft;
        }
    }
}
