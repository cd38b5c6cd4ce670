/*
 * Flags for the kind of transfer; Unknown is zero, and DownloadThenUpload is Download | Upload,
 * which is 0x600.
 */
using System;

namespace Amazon.CloudDrive.Services.FilesSync
{
    [Flags]
    public enum SyncTransferType
    {
        Unknown = 0x0,
        NonBlocking = 0x01,
        Delete = 0x02,
        Folder = 0x04,
        Upload = 0x200,
        Download = 0x400,
        DownloadThenUpload = Download | Upload
    }
}
