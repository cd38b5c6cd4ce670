/*
 * Generic event pairing a thumbnail of any type T with a path string; both are required to be
 * non-null at construction and cannot change afterwards.
 */
using System;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class ThumbnailGenerationFinishedEvent<T> : ICloudDriveEvent
    {
        public ThumbnailGenerationFinishedEvent([NotNull] T thumbnail, [NotNull] string path)
        {
            Thumbnail = thumbnail ?? throw new ArgumentNullException(nameof(thumbnail));
            Path = path ?? throw new ArgumentNullException(nameof(path));
        }

        [NotNull]
        public T Thumbnail { get; }
        [NotNull]
        public string Path { get; }
    }
}
