/*
 * Looks up a thumbnail of type T for a path using the Try pattern.
 */
using System.IO;

namespace Amazon.CloudDrive.Services.Thumbnails
{
    public interface IThumbnailProvider<T>
    {
        bool TryGetThumbnail(string Path, out T Thumbnail);
    }
}
