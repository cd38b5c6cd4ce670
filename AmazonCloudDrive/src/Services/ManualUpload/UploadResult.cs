/*
 * Holds the outcome of one upload attempt: error, retry reason, resulting status and the cloud
 * node when one is set; status starts as Waiting until assigned.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;

#nullable enable

namespace Amazon.CloudDrive.Services.ManualUpload
{
    [ExcludeFromCodeCoverage]
    public class UploadResult
    {
        public TransferError Error { get; set; }
        public RetryReason RetryReason { get; set; }
        public TransferStatus Status { get; set; } = TransferStatus.Waiting;
        [CanBeNull]
        public Node? Node { get; set; }
    }
}
