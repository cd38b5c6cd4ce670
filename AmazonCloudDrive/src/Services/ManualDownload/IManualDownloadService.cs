/*
 * Contract for downloads of nodes by id into a local path, with a non-media variant, a retry of
 * errored items, an enumeration flag and a cancel that reports a bool.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.ManualDownload
{
    public interface IManualDownloadService
    {
        Task DownloadNodes(string[] nodeIds, string localPath);
        Task DownloadNonMediaNodes(string[] nodeIds, string localPath);
        void RetryErrored();
        bool IsEnumerating { get; }
        bool Cancel();
    }
}
