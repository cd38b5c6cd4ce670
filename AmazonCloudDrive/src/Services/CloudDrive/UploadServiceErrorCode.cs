/*
 * PascalCase string constants for upload service error codes, grouped into request validation,
 * multipart upload state, authorization, quota, conflicts and throttling. Most values equal their
 * constant's name, so string comparison should use the value rather than assume the name.
 */
namespace Amazon.CloudDrive.Services.CloudDrive;

public static class UploadServiceErrorCode
{
    /// <summary>
    /// Request validation codes for file size, content name, content, and MD5.
    /// </summary>
    public const string InvalidFileSize = "InvalidFileSize";
    public const string MissingContentName = "MissingContentName";
    public const string MissingFileContent = "MissingFileContent";
    public const string MissingFileSize = "MissingFileSize";
    public const string MissingFileMd5 = "MissingFileMd5";
    public const string SocketException = "SocketException";
    /// <summary>
    /// Parent problems; NodeErrorCode holds uppercase counterparts of these three.
    /// </summary>
    public const string InvalidParent = "InvalidParent";
    public const string ParentNodeIdNotFound = "ParentNodeIdNotFound";
    public const string ParentNodeInTrash = "ParentNodeInTrash";
    /// <summary>
    /// Size checks against the expected size and against limits.
    /// </summary>
    public const string FileSizeLargerThanExpected = "FileSizeLargerThanExpected";
    public const string FileSizeSmallerThanExpected = "FileSizeSmallerThanExpected";
    public const string FileSizeTooLarge = "FileSizeTooLarge";
    public const string InvalidDateTimeFormat = "InvalidDateTimeFormat";
    public const string Md5MismatchError = "Md5MismatchError";
    /// <summary>
    /// Named for the only status change it allows, from pending to available.
    /// </summary>
    public const string StatusCanOnlyBeUpdatedFromPendingToAvailable = "StatusCanOnlyBeUpdatedFromPendingToAvailable";
    /// <summary>
    /// Multipart upload part fields that must be present.
    /// </summary>
    public const string MissingUploadId = "MissingUploadId";
    public const string MissingPartMd5 = "MissingPartMd5";
    public const string MissingPartSize = "MissingPartSize";
    public const string FileSizeTooSmall = "FileSizeTooSmall";
    public const string InvalidContentMd5Error = "InvalidContentMd5Error";
    public const string DateTimeNotInUTC = "DateTimeNotInUTC";
    public const string UnsupportedNodeKind = "UnsupportedNodeKind";
    public const string InvalidNodeKind = "InvalidNodeKind";
    public const string InvalidNodeStateForUpdate = "InvalidNodeStateForUpdate";
    /// <summary>
    /// Part numbering and size errors, then multipart lifecycle errors: completed, aborted,
    /// expired, completion running, or completed with missing parts.
    /// </summary>
    public const string InvalidPartNumber = "InvalidPartNumber";
    public const string InvalidPartSize = "InvalidPartSize";
    public const string PartSizeSmallerThanExpected = "PartSizeSmallerThanExpected";
    public const string PartSizeLargerThanExpected = "PartSizeLargerThanExpected";
    public const string MultipartUploadAlreadyCompleted = "MultipartUploadAlreadyCompleted";
    public const string MultipartUploadAlreadyAborted = "MultipartUploadAlreadyAborted";
    public const string MultipartUploadExpired = "MultipartUploadExpired";
    public const string MultipartUploadCompletionInProgress = "MultipartUploadCompletionInProgress";
    public const string CompleteUploadWithMissingPartsError = "CompleteUploadWithMissingPartsError";
    /// <summary>
    /// Access and authentication failures.
    /// </summary>
    public const string UnauthorizedAccess = "UnauthourizedAccess";
    public const string AuthenticationError = "AuthenticationError";
    public const string ForbiddenAccess = "ForbiddenAccess";
    /// <summary>
    /// Quota and subscription codes; NodeErrorCode has the uppercase forms INSUFFICIENT_STORAGE and
    /// NO_ACTIVE_SUBSCRIPTION_FOUND.
    /// </summary>
    public const string InsufficientStorage = "InsufficientStorage";
    public const string NoActiveSubscriptionFound = "NoActiveSubscriptionFound";
    public const string NodeNotFound = "NodeNotFound";
    public const string MultipartUploadNotFound = "MultipartUploadNotFound";
    /// <summary>
    /// Conflict and precondition codes, then unclassified client errors and throttling.
    /// </summary>
    public const string DuplicatesConflictError = "DuplicatesConflictError";
    public const string NameAlreadyExists = "NameAlreadyExists";
    public const string PreconditionFailed = "PreconditionFailed";
    public const string ConcurrentContentEdit = "ConcurrentContentEdit";
    public const string UnclassifiedClientError = "UnclassifiedClientError";
    public const string TooManyRequests = "TooManyRequests";
}
