/*
 * Describes one transfer item as it is listed. It carries a target type, transfer and user status,
 * an error code, names, a path, a size, progress and two dates, and it can produce a web link. It
 * raises property change notifications and is disposable.
 */
using System;
using System.ComponentModel;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Authentication;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Helpers;
using System.Collections.Concurrent;

namespace Amazon.CloudDrive.UI
{
    public interface IDisplayItem : IDisposable, INotifyPropertyChanged
    {
        TargetType TargetType { get; }
        TransferStatus Status { get; }
        UserStatus UserStatus { get; }
        TransferError ErrorCode { get; }
        string FriendlyName { get; }
        string FullPath { get; }
        string StatusToolTip { get; }
        string StatusString { get; }
        string DisplayStatusString { get; }
        long SizeBytes { get; }
        bool CanViewItem { get; }
        bool ShowLastModifiedDate { get; }
        double Progress { get; }
        long Id { get; }
        CloudDriveLink GetWebLink();
        /// <summary>
        /// Takes a FileTransferProgressEvent, while Progress is exposed as a double.
        /// </summary>
        void SubscribeForProgress(FileTransferProgressEvent progress);
        DateTimeOffset LastModifiedDate { get; }
        /// <summary>
        /// SortDate is separate from LastModifiedDate, so the ordering need not follow the modified
        /// date.
        /// </summary>
        DateTimeOffset SortDate { get; }
    }
}
