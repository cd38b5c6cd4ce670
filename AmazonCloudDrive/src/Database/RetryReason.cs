/*
 * Records why a transfer was requeued; Reupdate sits apart from the sequential values at 999.
 */
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.CloudDrive.Services.CloudDrive.Model;
namespace Amazon.CloudDrive.Database;

/// <summary>
/// These need to be unique, do not change the values here without updating DatabaseContext scripts
/// </summary>
[Dimension(MetricType.String)]
public enum RetryReason
{
    None                         = 0,
    Error                        = 1,
    ResumableCompleting          = 2,
    NetworkError                 = 3,
    PreviouslyPaused             = 4,
    /// <summary>
    /// Several names here also exist in TransferError, but only some share a number: NetworkError
    /// is 3 in both, while NoResumeState is 5 here and 39 there, so casting between the two enums
    /// does not map one to the other.
    /// </summary>
    NoResumeState                = 5,
    RequestTimeOut               = 6,
    PendingNodeCompleting        = 7,
    DeferredUploads              = 8,
    ContentTypeFiltered          = 9,
    TryRecreateUnavailableDestination = 10,
    FallbackToCreateDelete = 11,
    SizeChangedDuringUpload = 12,
    NameConflictSaveAsNew = 13,
    NameConflictReplace = 14,
    ObjectDisposed = 15,
    SizeChangedBeforeUpload = 16,
    ManualRetry = 17,
    
    Reupdate = 999
}
