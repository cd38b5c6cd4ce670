/*
 * Mutable sync event that is both a transfer event and a sync record, adding status and sort
 * timestamps, a display name and node and parent ids.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.Services.FilesSync.Events
{
    public interface ISyncEvent : ITransferEvent, ISyncRecord
    {
        /// <summary>
        /// The members marked new hide same-named members of the base interfaces and give each a
        /// setter, so code holding an ISyncEvent can write values that a base view may expose for
        /// reading only, as ISyncRecord does for Status.
        /// </summary>
        new long Id { get; set; }
        new string Path { get; set; }
        new long Size { get; set; }
        new DateTimeOffset CreatedDate { get; set; }
        new DateTimeOffset ModifiedDate { get; set; }
        DateTimeOffset StatusChanged { get; set; }
        DateTimeOffset SortDate { get; set; }
        new SyncStatus Status { get; set; }
        new TransferError ErrorCode { get; set; }
        new TargetType TargetType { get; set; }
        /// <summary>
        /// Also redeclares ISyncRecord's get-only TransferType with a setter.
        /// </summary>
        SyncTransferType TransferType { get; set; }

        string FriendlyName { get; set; }
        string NodeId { get; set; }
        string ParentId { get; set; }
    }
}
