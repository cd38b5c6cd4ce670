/*
 * Produces small NSImage thumbnails for image and video files on the thread pool, using ImageIO
 * and AVFoundation, and picks the route by the path's content type. Every outcome, including
 * blank, unsupported and failed paths, is announced as a ThumbnailGenerationFinishedEvent, which
 * LocalThumbnailProvider can subscribe to in order to fill its cache. Errors raised while reading
 * a file are logged, and the shared empty image is returned in place of a thumbnail. Each image or
 * video attempt records an Attempt health metric and then a Success or Failed one.
 */
using System;
using System.Threading.Tasks;
using Foundation;
using AppKit;
using AVFoundation;
using CoreGraphics;
using CoreMedia;
using ImageIO;
using JetBrains.Annotations;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Thumbnails;
using Amazon.CloudDrive.Helpers.SupportedContentTypes;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// A thumbnail generator that uses native APIs to generate thumbnails for images and videos.
    /// </summary>
    public class NativeThumbnailGenerator : IThumbnailGenerator<NSImage>
    {
        /// <summary>
        /// ImageIO bounds the longest side in pixels, so a 4000x3000 photo gives 32x24. The same
        /// value bounds video frames.
        /// </summary>
        private const int ThumbnailSize = 32;
        /// <summary>
        /// A single blank image shared by every result that has no thumbnail. It is never null, so
        /// callers must test its content rather than compare it against null.
        /// </summary>
        private static readonly NSImage _emptyThumbnail = new NSImage();
        private readonly IEventService _eventService;

        public NativeThumbnailGenerator(IEventService eventService)
        {
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
        }

        public async Task<NSImage> GenerateThumbnailAsync(string path)
        {
            // Because the method is async, this exception is carried by the returned task and is
            // raised when the task is awaited.
            if (path == null) throw new ArgumentNullException(nameof(path));

            // Blank paths skip type detection but still publish the finished event, so listeners
            // receive a result for every request.
            if (string.IsNullOrWhiteSpace(path))
            {
                _eventService.Publish(new ThumbnailGenerationFinishedEvent<NSImage>(_emptyThumbnail, path));
                return _emptyThumbnail;
            }

            // Image types are checked before video types, so a path that both helpers accept is
            // treated as an image.
            if (path.IsImageType())
            {
                // generate thumbnail for image
                return await GenerateImageThumbnailAsync(path);
            }
            else if (path.IsVideoType())
            {
                // generate thumbnail for video
                return await GenerateVideoThumbnailAsync(path);
            }
            else
            {
                // For other file types, return an empty thumbnail
                _eventService.Publish(new ThumbnailGenerationFinishedEvent<NSImage>(_emptyThumbnail, path));
                return _emptyThumbnail;
            }
        }

        private async Task<NSImage> GenerateImageThumbnailAsync(string filePath)
        {
            // The ImageIO work runs on the thread pool, so the caller's thread is not blocked
            // while the file is decoded.
            var task = Task.Run(() =>
            {
                var thumbnail = _emptyThumbnail;
                var hasThumbnail = false;

                try
                {
                    App.AddHealthMetricWithPivots(HealthMetrics.Thumbnails.Generation, new Enum[] { Pivots.Attempt.Attempt, Pivots.MediaType.Photos });
                    var url = NSUrl.FromFilename(filePath);
                    var imageSource = CGImageSource.FromUrl(url);

                    if (imageSource is not null)
                    {
                        // Always builds the thumbnail from the full image rather than an embedded
                        // preview. It scales so the longest side is at most ThumbnailSize and
                        // applies the orientation so that rotated photos appear upright.
                        var options = new CGImageThumbnailOptions
                        {
                            CreateThumbnailFromImageIfAbsent = true,
                            CreateThumbnailFromImageAlways = true,
                            MaxPixelSize = ThumbnailSize,
                            CreateThumbnailWithTransform = true
                        };

                        using var thumbnailImage = imageSource.CreateThumbnail(0, options);
                        if (thumbnailImage is not null)
                        {
                            thumbnail = new NSImage(thumbnailImage, new CGSize((int)thumbnailImage.Width, (int)thumbnailImage.Height));
                            // A thumbnail counts as a success only if it has content. Otherwise
                            // the Failed pivot is recorded, even though an image object was built.
                            if (thumbnail.HasContent())
                            {
                                hasThumbnail = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    App.Logger.Error(ex, "Error generating image thumbnail for {FilePath}", filePath);
                }

                // This call sits outside the try, so a Success or Failed count follows each
                // attempt even after a caught exception.
                App.AddHealthMetricWithPivots(HealthMetrics.Thumbnails.Generation, new Enum[] { hasThumbnail ? Pivots.Attempt.Success : Pivots.Attempt.Failed, Pivots.MediaType.Photos });
                _eventService.Publish(new ThumbnailGenerationFinishedEvent<NSImage>(thumbnail, filePath));
                return thumbnail;
            });

            return await task;
        }

        private async Task<NSImage> GenerateVideoThumbnailAsync(string filePath)
        {
            var task = Task.Run(() =>
            {
                var thumbnail = _emptyThumbnail;
                var hasThumbnail = false;

                try
                {
                    App.AddHealthMetricWithPivots(HealthMetrics.Thumbnails.Generation, new Enum[] { Pivots.Attempt.Attempt, Pivots.MediaType.Videos });
                    var url = NSUrl.FromFilename(filePath);
                    var asset = AVAsset.FromUrl(url);
                    // Applying the preferred track transform rotates frames as they were recorded.
                    // The square maximum size caps both width and height at ThumbnailSize.
                    var imageGenerator = new AVAssetImageGenerator(asset)
                    {
                        AppliesPreferredTrackTransform = true,
                        MaximumSize = new CGSize(ThumbnailSize, ThumbnailSize)
                    };

                    // Requests the frame at one second, expressed as 600 units of a 1/600-second
                    // timescale. The actual frame time and error outputs are discarded.
                    var time = CMTime.FromSeconds(1, 600);
                    using var cgImage = imageGenerator.CopyCGImageAtTime(time, out _, out _);
                    if (cgImage is not null)
                    {
                        thumbnail = new NSImage(cgImage, new CGSize((int)cgImage.Width, (int)cgImage.Height));
                        if (thumbnail.HasContent())
                        {
                            hasThumbnail = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    App.Logger.Error(ex, "Error generating video thumbnail for {FilePath}", filePath);
                }

                App.AddHealthMetricWithPivots(HealthMetrics.Thumbnails.Generation, new Enum[] { hasThumbnail ? Pivots.Attempt.Success : Pivots.Attempt.Failed, Pivots.MediaType.Videos });
                _eventService.Publish(new ThumbnailGenerationFinishedEvent<NSImage>(thumbnail, filePath));
                return thumbnail;
            });

            return await task;
        }
    }
}
