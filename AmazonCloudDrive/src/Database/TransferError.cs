/*
 * Enumerates why a transfer failed, stored by number. Values 1 to 51 cover local and client-side
 * failures, while the block from 192 and the values from 3088 up follow the existing comment's
 * service-code note. Every member has an explicit value, and the gaps between values stay unused.
 */
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.CloudDrive.Services.CloudDrive.Model;
namespace Amazon.CloudDrive.Database;

/// <summary>
/// !!!! anything after 200 is a service error !!!!
/// DO NOT CHANGE ANYTHING ABOVE OR THEY WILL BE REPLACED !!!!
/// These need to be unique, do not change the values here without updating DatabaseContext scripts
/// </summary>
[Dimension(MetricType.String)]
public enum TransferError
{
    None                            = 0,
    Unknown                         = 1,
    Fatal                           = 2,
    NetworkError                    = 3,
    IO                              = 4,
    TargetTypeUnknown               = 5,
    BadRequest                      = 6,
    Canceled                        = 7,
    /// <summary>
    /// The values skip 8 to 16, so a new member added here without a value would take 18 from
    /// OutOfStorage and silently duplicate PathTooLong.
    /// </summary>
    OutOfStorage                    = 17,
    PathTooLong                     = 18,
    FileInUse                       = 19,
    Security                        = 20,
    UnauthorizedAccess              = 21,
    FileWithSameNameExists          = 22,
    FolderWithSameNameExists        = 23,
    FileConflict                    = 24,
    FileNotFound                    = 25,
    FolderNotFound                  = 32,
    DriveNotFound                   = 33,
    NetworkDriveNotFound            = 34,
    RootDirectoryUploaded           = 35,
    InvalidCharacters               = 36, 
    // Do not remove this one - it can come down from the service        
    PathCollision                   = 37,
    NeedsCompletion                 = 38,
    NoResumeState                   = 39,
    NeedsPhotoLibraryPermissions    = 40,
    PhotoLibraryEditedContentNotFound   = 41,
    /// <summary>
    /// The numbers jump from 41 to 48, so code should not assume the values are contiguous.
    /// </summary>
    TemporaryFileAccess             = 48, // unimplemented
    FileTypeNotSupported            = 49,
    SizeChanged                     = 50, 
    PreUploadCheckFailed            = 51,

    // values which match error codes returned from the cloudapi
    // retries are handled in TransferQueueProcessor.ShouldRetry
    CloudDriveOverQuota = 192,
    CloudDriveFileSizeLimitExceeded = 193,
    CloudDriveNodeConflict = 194,
    ProtectedFolderConflict = 195,  

    InsufficientPermissionsForMove = 196,
    InsufficientPermissionsForUpdateMetadata = 197,
    InsufficientPermissionsForTrashRestore = 198,
    InsufficientPermissionsForPurge = 199,
    InsufficientPermissionsForDownload = 200,
    InsufficientPermissionsForShare = 201,
    
    /// <summary>
    /// This block starts at 3088, not 202.
    /// </summary>
    InsufficientPermissionsForAddChild = 3088,
    InsufficientPermissionsForUpdateContent = 3089,
    InsufficientPermissionsUnknown  = 3090,
    NodeNotFound                    = 3091,
    ParentNodeUnavailable           = 3092,
    MissingFileData                 = 3093,
    MultipartUploadFileSizeLimitExceeded    = 3094,
    InvalidNodeKind                 = 3095,
    InvalidNodeStateForUpdate       = 3096,
    AuthenticationError             = 3097,
    /// <summary>
    /// The numbers jump from 3097 to 3104, leaving 3098 to 3103 unused.
    /// </summary>
    PreconditionFailed              = 3104,

    /// <summary>
    /// ConcurrentContentEdit (3122) is declared before TooManyRequests (3105), so declaration order
    /// is not numeric order; sort by value, not position.
    /// </summary>
    ConcurrentContentEdit           = 3122,
    
    TooManyRequests                 = 3105,
    MultipartUploadNotFound         = 3106,
    MultipartUploadInvalidRequest   = 3107,
    MultipartUploadCompletionMissingParts = 3108,
    MultipartUploadAlreadyCompleted = 3109,
    MultipartUploadAlreadyAborted   = 3110,
    MultipartUploadExpired          = 3111,
    MultipartUploadCompletionInProgress = 3112,
    MultipartUploadFailed = 3113,
    /// <summary>
    /// 3114 to 3119 and 3121 are unused.
    /// </summary>
    MultipartUploadUnknown = 3120,
    CloudOperationWasUnsuccessful = 3123,
    FileOrDirectoryCorruptedAndUnreadable  = 3124,
    /// <summary>
    /// ObjectDisposed and SizeChangedBeforeUpload also exist in RetryReason, as 15 and 16, so they
    /// must be mapped by name.
    /// </summary>
    ObjectDisposed = 3125,
    SizeChangedBeforeUpload = 3126,
    NetworkRedirect = 3127
}
