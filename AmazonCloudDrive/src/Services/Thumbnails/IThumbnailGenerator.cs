using System.IO;
using System.Threading.Tasks;
using ReactiveUI;

namespace Amazon.CloudDrive.Services.Thumbnails
{
    /// <summary>
    /// Builds a thumbnail of type T from a file path.
    /// </summary>
    public interface IThumbnailGenerator<T>
    {
        // Files may be added to the cache during the process
        Task<T> GenerateThumbnailAsync(string Path);
    }
}
