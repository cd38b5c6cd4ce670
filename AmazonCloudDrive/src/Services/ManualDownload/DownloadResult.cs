using System.IO;

namespace Amazon.CloudDrive.Services.ManualDownload
{
    /// <summary>
    /// A finished download: the temporary file that holds the content and the destination it is
    /// to be moved to. Failure has neither.
    /// </summary>
    public class DownloadResult
    {
        public static readonly DownloadResult Failure = new DownloadResult(null, null);

        public DownloadResult(FileInfo temporaryInfo, FileInfo destinationInfo)
        {
            TemporaryInfo = temporaryInfo;
            DestinationInfo = destinationInfo;
        }

        public bool Success => TemporaryInfo != null;

        public FileInfo TemporaryInfo { get; }

        public FileInfo DestinationInfo { get; }
    }
}
