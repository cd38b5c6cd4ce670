using System.IO;

namespace Amazon.CloudDrive.Services.ManualDownload
{
    /// <summary>
    /// What ParallelDownloadManager wrote: the file the content landed in.
    /// </summary>
    public class DownloadedFile
    {
        public DownloadedFile(FileInfo destinationFile)
        {
            DestinationFile = destinationFile;
        }

        public FileInfo DestinationFile { get; }
    }
}
