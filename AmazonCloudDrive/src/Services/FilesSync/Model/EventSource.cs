/*
 * Flags enum naming where an event came from; each specific source carries its family bit, so
 * FileSystemWalker is 0x003, FileSystemWatcher 0x005, CloudDriveScanner 0x060 and
 * CloudDriveWatcher 0x0A0.
 */
using System;

namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    [Flags]
    public enum EventSource : int
    {
        Unknown                 = 0x000,
        FileSystem              = 0x001,
        FileSystemWalker        = FileSystem | 0x002,
        FileSystemWatcher       = FileSystem | 0x004,
        CloudDrive              = 0x020,
        CloudDriveScanner       = CloudDrive | 0x040,
        CloudDriveWatcher       = CloudDrive | 0x080,
        SyncEngine              = 0x400,
        /// <summary>
        /// 0xC00 includes the SyncEngine bit 0x400, so a HasFlag(SyncEngine) test also matches
        /// Database.
        /// </summary>
        Database                = 0xC00,
        /// <summary>
        /// Equals 0x1400.
        /// </summary>
        OperationFinished       = SyncEngine | 0x1000
    }
}
