/*
 * Translates transfer failures into the sync engine's error codes, and from there into sync
 * statuses, transfer statuses, retry reasons and log levels. An exception passes through
 * ToTransferError, which unwraps aggregates and runs an ordered chain of type checks. It then
 * tries service error strings and HTTP status codes, then platform and OS error codes, and finally
 * recurses into inner exceptions; the exception overload logs every result. ToSyncStatus,
 * ToTransferStatus, ToRetryReason and IsRetriableException all project that single code, so their
 * exception overloads also pay for the logging and any crash log. The remaining helpers search or
 * unwrap AggregateException trees, classify exceptions by type, and attach diagnostic data without
 * throwing.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Security;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using static Amazon.CloudDrive.HealthMetrics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.MultipartUpload;
using JetBrains.Annotations;
using Serilog.Events;
using SQLite;
using Foundation;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
using App = Amazon.CloudDrive.App;
using SyncStatus = Amazon.CloudDrive.Services.FilesSync.SyncStatus;

namespace System
{
    /// <summary>
    /// Because the class sits in namespace System, its extensions are visible wherever that
    /// namespace is imported, with no extra using directive.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// A null exception maps through ToTransferError to None and therefore to Waiting. The
        /// conversion logs the mapped code and may write a crash log for exceptions it cannot map.
        /// </summary>
        public static SyncStatus ToSyncStatus([JetBrains.Annotations.CanBeNull] this Exception e)
        {
            TransferError transferError = e.ToTransferError();
            return transferError.ToSyncStatus();
        }

        /// <summary>
        /// Only the listed permanent failures become Errored. Every other code stays Waiting,
        /// including retriable ones such as NetworkError and unlisted ones such as FileConflict or
        /// DriveNotFound. For example, PathTooLong gives Errored while IO gives Waiting.
        /// </summary>
        public static SyncStatus ToSyncStatus(this TransferError errorCode)
        {
            switch (errorCode) {
                case TransferError.None:
                    return SyncStatus.Waiting;

                case TransferError.NeedsCompletion:
                    return SyncStatus.Completing;

                case TransferError.NodeNotFound:
                case TransferError.PathTooLong:
                case TransferError.UnauthorizedAccess:
                case TransferError.InvalidCharacters:
                case TransferError.Fatal:
                case TransferError.PathCollision:
                case TransferError.TemporaryFileAccess:
                case TransferError.CloudDriveOverQuota:
                case TransferError.CloudDriveFileSizeLimitExceeded:
                case TransferError.InsufficientPermissionsForMove:
                case TransferError.InsufficientPermissionsForUpdateMetadata:
                case TransferError.InsufficientPermissionsForTrashRestore:
                case TransferError.InsufficientPermissionsForPurge:
                case TransferError.InsufficientPermissionsForDownload:
                case TransferError.InsufficientPermissionsForShare:
                case TransferError.InsufficientPermissionsForAddChild:
                case TransferError.InsufficientPermissionsForUpdateContent:
                case TransferError.InsufficientPermissionsUnknown:
                    return SyncStatus.Errored;

                default:
                    return SyncStatus.Waiting;
            }
        }
        /// <summary>
        /// Follows the same path as ToSyncStatus but produces the finer-grained transfer status; a
        /// null exception yields Waiting.
        /// </summary>
        public static TransferStatus ToTransferStatus([JetBrains.Annotations.CanBeNull] this Exception e)
        {
            TransferError transferError = e.ToTransferError();
            return transferError.ToTransferStatus();
        }

        /// <summary>
        /// Cases are tested from top to bottom, so None and NeedsCompletion are resolved before the
        /// retriable guard. Any code that is neither listed nor retriable falls out of the switch
        /// to Errored. Example: NetworkError gives Retrying, MultipartUploadAlreadyCompleted gives
        /// Completed, and CloudDriveOverQuota gives Errored.
        /// </summary>
        public static TransferStatus ToTransferStatus(this TransferError errorCode)
        {
            switch (errorCode) {
                case TransferError.None:
                    return TransferStatus.Waiting;

                case TransferError.NeedsCompletion:
                    return TransferStatus.Completing;

                // The guard runs IsRetriableTransferError for every code not already matched. The
                // two multipart codes below are not in that list, so their position after the
                // guard does not change their result.
                case var _ when errorCode.IsRetriableTransferError():
                    return TransferStatus.Retrying;
                case TransferError.MultipartUploadCompletionInProgress:
                    return TransferStatus.MultipartUploadCompleting;
                case TransferError.MultipartUploadAlreadyCompleted:
                    return TransferStatus.Completed;
            }

            return TransferStatus.Errored;

        }
        /// <summary>
        /// Defines which codes count as transient. Unknown is included, so unmapped exceptions and
        /// unexpected HTTP statuses end up Retrying rather than Errored. ToTransferStatus and
        /// IsRetriableException both depend on this list.
        /// </summary>
        private static bool IsRetriableTransferError(this TransferError errorCode)
        {
            switch(errorCode)
            {
                case TransferError.Unknown:
                case TransferError.NetworkError:
                case TransferError.IO:
                case TransferError.BadRequest:
                case TransferError.FileInUse:
                case TransferError.NoResumeState:
                case TransferError.SizeChanged:
                case TransferError.ParentNodeUnavailable:
                case TransferError.MultipartUploadUnknown:
                case TransferError.ConcurrentContentEdit:
                case TransferError.ObjectDisposed:
                case TransferError.SizeChangedBeforeUpload:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A null exception maps to None, which is not retriable, so the result is false. The
        /// conversion logs the mapped code as a side effect.
        /// </summary>
        public static bool IsRetriableException([JetBrains.Annotations.CanBeNull] this Exception e)
        {
            TransferError transferError = e.ToTransferError();
            return transferError.IsRetriableTransferError();
        }
        
        /// <summary>
        /// Maps a string error type to a TransferError. This may be a CDS codified name or a native exception.
        /// </summary>
        public static bool TryParseErrorType([JetBrains.Annotations.CanBeNull] this string errorType, out TransferError error)
        {
            // The out value is set to None first so it is assigned on every path. Matching is
            // exact and case-sensitive, and several service spellings and native exception names
            // collapse into one code. A null or unrecognised string takes the default branch,
            // returns false and leaves None. Example: "PARENT_NODE_IN_TRASH" gives
            // ParentNodeUnavailable, which is retriable and becomes
            // RetryReason.TryRecreateUnavailableDestination.
            error = TransferError.None;

            switch (errorType)
            {
                case "SocketException":
                case "NETWORK_TIMEOUT":
                // Duplicate-id and retry-exhaustion strings are grouped with socket errors and
                // timeouts, so all of them become NetworkError and are retried.
                case "ID_ALREADY_EXISTS":
                case "MAX_RETRIES_EXCEEDED":
                    error = TransferError.NetworkError;
                    break;

                case "ParentNodeInTrash":
                case "PARENT_NODE_IN_TRASH":
                case "ParentNodeIdNotFound":
                case "PARENT_NODE_ID_NOT_FOUND":
                case "InvalidParent":
                    error = TransferError.ParentNodeUnavailable;
                    break;

                case "MD5_DUPLICATE":
                case "DuplicatesConflictError":
                    // Both duplicate spellings map to CloudDriveNodeConflict, the same code a
                    // NodeKindException produces.
                    error = TransferError.CloudDriveNodeConflict;
                    break;

                case "NameAlreadyExists":
                case "NAME_ALREADY_EXISTS":
                    error = TransferError.FileConflict;
                    break;

                case "InvalidFileSize":
                case "MissingFileSize":
                case "MissingContentName":
                case "MissingFileContent":
                case "InvalidDateTimeFormat":
                case "MissingFileMd5":
                case "InvalidContentMd5Error":
                case "DateTimeNotInUTC":
                    error = TransferError.MissingFileData;
                    break;

                case "Md5MismatchError":
                case "FileSizeSmallerThanExpected":
                case "FileSizeLargerThanExpected":
                    // MD5 and size mismatches map to FileInUse, a retriable code, so
                    // ToTransferStatus gives Retrying rather than Errored.
                    error = TransferError.FileInUse;
                    break;

                case "ForbiddenAccess":
                case "INSUFFICIENT_STORAGE":
                case "InsufficientStorage":
                case "NO_ACTIVE_SUBSCRIPTION_FOUND":
                case "NoActiveSubscriptionFound":
                    // Forbidden access and missing-subscription strings share the over-quota code.
                    // ToSyncStatus marks that code Errored, and it is logged only at Verbose.
                    error = TransferError.CloudDriveOverQuota;
                    break;

                case "FileSizeTooSmall":
                case "FileSizeTooLarge":
                    // MultipartUploadFileSizeLimitExceeded is neither retriable nor in
                    // ToSyncStatus's Errored list, so ToTransferStatus gives Errored while
                    // ToSyncStatus gives Waiting.
                    error = TransferError.MultipartUploadFileSizeLimitExceeded;
                    break;
                case "InvalidNodeKind":
                case "UnsupportedNodeKind":
                    error = TransferError.InvalidNodeKind;
                    break;
                
                case "InvalidNodeStateForUpdate":
                case "StatusCanOnlyBeUpdatedFromPendingToAvailable":
                    error = TransferError.InvalidNodeStateForUpdate;
                    break;
                case "AuthenticationError":
                    error = TransferError.AuthenticationError;
                    break;

                case "NodeNotFound":
                    error = TransferError.NodeNotFound;
                    break;
                case "PreconditionFailed":
                    error = TransferError.PreconditionFailed;
                    break;
                case "ConcurrentContentEdit":
                    error = TransferError.ConcurrentContentEdit;
                    break;
                case "TooManyRequests":
                    error = TransferError.TooManyRequests;
                    break;
                case "MultipartUploadNotFound":
                    error = TransferError.MultipartUploadNotFound;
                    break;
                case "MissingUploadId":
                case "MissingPartSize":
                case "InvalidPartSize":
                case "InvalidPartNumber":
                case "MissingPartMd5":
                case "PartSizeSmallerThanExpected":
                case "PartSizeLargerThanExpected":
                    error = TransferError.MultipartUploadInvalidRequest;
                    break;
                case "CompleteUploadWithMissingPartsError":
                    error = TransferError.MultipartUploadCompletionMissingParts;
                    break;
                // This code is reported as Completed by ToTransferStatus, and the in-progress
                // completion code below gives MultipartUploadCompleting.
                case "MultipartUploadAlreadyCompleted":
                    error = TransferError.MultipartUploadAlreadyCompleted;
                    break;
                case "MultipartUploadAlreadyAborted":
                    error = TransferError.MultipartUploadAlreadyAborted;
                    break;
                case "MultipartUploadExpired":
                    error = TransferError.MultipartUploadExpired;
                    break;
                case "MultipartUploadCompletionInProgress":
                    error = TransferError.MultipartUploadCompletionInProgress;
                    break;
                // Returning here skips the final true, and the caller falls back to its own
                // checks.
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// This are the possible error strings from the DESIGN - service error types. Our response should use 
        /// these strings but on occasion, menlo or our proxy will return the name of the native inner exception 
        /// that died on the server rather than the expected code.
        /// 
        /// We also need error strings mapped from .NET and Java exceptions thrown by the HTTP stack when running 
        /// native on the desktop clients.
        /// </summary>
        public static TransferError ToTransferError(this IBaseHttpResponse response)
        {
            // Checks run in a fixed order: the explicit error string, then the permission prefix,
            // then a transport-failure name, then the HTTP status code. The first match wins, so a
            // recognised error string always overrides the status. Example: a 404 carrying
            // "PARENT_NODE_ID_NOT_FOUND" gives ParentNodeUnavailable, not NodeNotFound.
            if (response == null) throw new ArgumentNullException(nameof(response));

            // The mapping is meant only for failed responses; HttpStatusCode.OK has no case of its
            // own in the switch below.
            Assume.AreNotEqual(response.StatusCode, HttpStatusCode.OK,
                    nameof(response.StatusCode), $"StatusCode should not be '{HttpStatusCode.OK}'");            

            
            if (TryParseErrorType(response.ErrorType, out TransferError error))
            {
                return error;
            }


            // This runs after TryParseErrorType and still sees these strings, because no
            // INSUFFICIENT_PERMISSION_ string appears in that table.
            if (IsResponseErrorTypePermissionError(response))
            {
                return GetTransferErrorForPermissionErrorType(response);
            }

            // Covers responses whose ErrorType names a transport failure reported by the platform
            // HTTP stack rather than a service error.
            if (IsResponseErrorTypeWebException(response))
            {
                return TransferError.NetworkError;
            }

            // Reached only when ErrorType was null or matched none of the three string checks
            // above.
            switch (response.StatusCode)
            {
                // These are cases where a rsponse status makes it beyond our network stack (the HTTP stack on the proper platform to the CDS service which returned an error)
                case HttpStatusCode.ServiceUnavailable:
                case HttpStatusCode.InternalServerError:
                case HttpStatusCode.Conflict:
                case (HttpStatusCode)709: // Service connection timeout
                case HttpStatusCode.Unauthorized:
                    // Unauthorized during file content usually means that the node ID is not in the correct format (Constant HCL)
                    return TransferError.NetworkError;

                // BadRequest is retriable, but each one that arrives without a recognised error
                // string is also recorded in the crash log.
                case HttpStatusCode.BadRequest:

                    // Write any unexpected bad request to the crash log to try and find new errors we don't know about.
                    WriteCrashLog(response);

                    return TransferError.BadRequest;

                // A Forbidden status without a recognised error string is treated as permanent,
                // because Fatal gives Errored in both status mappings.
                case HttpStatusCode.Forbidden:
                    return TransferError.Fatal;

                case HttpStatusCode.NotFound:
                    return TransferError.NodeNotFound;

                case HttpStatusCode.PreconditionFailed:
                    return TransferError.PreconditionFailed;

                // NetworkRedirect is not in the retriable list, so ToTransferStatus gives Errored,
                // yet it is logged at Error like NetworkError.
                case HttpStatusCode.Found: // Why do we get 302's here?
                    return TransferError.NetworkRedirect;

                // Any other status is unexpected. It is logged as fatal with both its number and
                // its name, written to the crash log, and breaks into an attached debugger. It
                // then maps to Unknown, which is retriable.
                default:
                    App.Logger.Fatal($"Cloud Drive Services returned an invalid status code {(int)response.StatusCode} {response.StatusCode.ToString()}");

                    WriteCrashLog(response);
                    
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }

                    return TransferError.Unknown;
            }
        }

        /// <summary>
        /// Converts Managed Exceptions into a formal <see cref="RetryReason"/> 
        /// </summary>
        public static RetryReason ToRetryReason([JetBrains.Annotations.CanBeNull]this Exception e, [JetBrains.Annotations.CanBeNull] TransferError? errorCode = null)
        {
            // Exception type checks take precedence over a supplied errorCode; only when none
            // match is errorCode used, or computed from the exception if it is absent. Example: a
            // TaskCanceledException, which derives from OperationCanceledException, gives
            // PreviouslyPaused even when NetworkError is passed. A null exception with no code
            // maps to None and gives RetryReason.None.
            if (e is OperationCanceledException)
            {
                return RetryReason.PreviouslyPaused;
            }

            if (e is RequestTimeoutException)
            {
                return RetryReason.RequestTimeOut;
            }

            if (e is PendingNodeRetryLaterException)
            {
                return RetryReason.PendingNodeCompleting;
            }

            if (e is FallbackToCreateDeleteException)
            {
                return RetryReason.FallbackToCreateDelete;
            }

            // These types are caught here because the code path below would turn them into
            // SizeChanged, which has no retry reason of its own and would give the generic Error.
            if (e is SizeChangedDuringUploadException || e is ZeroSizeFileShouldDebounceException)
            {
                return RetryReason.SizeChangedDuringUpload;
            }

            // After the coalesce, errorCode always holds a value, so .Value cannot throw.
            // Computing the code here logs it through ToTransferError.
            errorCode = errorCode ?? e.ToTransferError();
            return errorCode.Value.ToRetryReason();

        }

        /// <summary>
        /// Only codes with a dedicated recovery path get a specific reason, and every other code,
        /// permanent or transient, gives Error. Example: ParentNodeUnavailable gives
        /// TryRecreateUnavailableDestination, while FileInUse gives Error.
        /// </summary>
        public static RetryReason ToRetryReason(this TransferError errorCode)
        {
            switch (errorCode)
            {
                case TransferError.None:
                    return RetryReason.None;

                case TransferError.NetworkError:
                    return RetryReason.NetworkError;

                case TransferError.NoResumeState:
                    return RetryReason.NoResumeState;

                case TransferError.NeedsCompletion:
                    return RetryReason.ResumableCompleting;

                case TransferError.ParentNodeUnavailable:
                    return RetryReason.TryRecreateUnavailableDestination;

                case TransferError.ObjectDisposed:
                    return RetryReason.ObjectDisposed;
                case TransferError.SizeChangedBeforeUpload:
                    return RetryReason.SizeChangedBeforeUpload;
                default:
                    return RetryReason.Error;
            }
        }

        /// <summary>
        /// A null ErrorType is rejected first. ErrorType is then parsed case-sensitively as a
        /// WebExceptionStatus name. Other status names such as Timeout or RequestCanceled parse
        /// successfully but fall through to false.
        /// </summary>
        private static bool IsResponseErrorTypeWebException(IBaseHttpResponse response)
        {
            if (response.ErrorType == null) return false;
            
            if (Enum.TryParse(response.ErrorType, out WebExceptionStatus status))
            {
                // Send/Receive errors are to be treated as network errors
                switch (status)
                {
                    case WebExceptionStatus.ConnectFailure:
                    case WebExceptionStatus.ConnectionClosed:
                    case WebExceptionStatus.KeepAliveFailure:
                    case WebExceptionStatus.NameResolutionFailure:
                    case WebExceptionStatus.PipelineFailure:
                    case WebExceptionStatus.ProxyNameResolutionFailure:
                    case WebExceptionStatus.ReceiveFailure:
                    case WebExceptionStatus.SecureChannelFailure:
                    case WebExceptionStatus.SendFailure:
                    case WebExceptionStatus.TrustFailure:
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if the error type is an "INSUFFICIENT_PERMISSION" error type
        /// </summary>
        private static bool IsResponseErrorTypePermissionError(IBaseHttpResponse response)
        {
            // Null is rejected first because StartsWith on a null string would throw.
            if (response.ErrorType == null) return false;

            return response.ErrorType.StartsWith("INSUFFICIENT_PERMISSION_");
        }

        /// <summary>
        /// Given an error of INSUFFICIENT_PERMISSION_*, return the appropriate TransferError.
        /// </summary>
        private static TransferError GetTransferErrorForPermissionErrorType(IBaseHttpResponse response)
        {
            // Called only after the prefix test, so ErrorType already begins with
            // INSUFFICIENT_PERMISSION_ and any unlisted suffix gives
            // InsufficientPermissionsUnknown. Every permission code returned here is Errored in
            // both ToSyncStatus and ToTransferStatus.
            if (response.ErrorType == null) return TransferError.None;

            switch (response.ErrorType)
            {
                case "INSUFFICIENT_PERMISSION_FOR_DOWNLOAD":
                    return TransferError.InsufficientPermissionsForDownload;
                case "INSUFFICIENT_PERMISSION_FOR_ADD_CHILD":
                    return TransferError.InsufficientPermissionsForAddChild;
                case "INSUFFICIENT_PERMISSION_FOR_MOVE":
                    return TransferError.InsufficientPermissionsForMove;
                case "INSUFFICIENT_PERMISSION_FOR_PURGE":
                    return TransferError.InsufficientPermissionsForPurge;
                case "INSUFFICIENT_PERMISSION_FOR_SHARE":
                    return TransferError.InsufficientPermissionsForShare;
                case "INSUFFICIENT_PERMISSION_FOR_TRASH_RESTORE":
                    return TransferError.InsufficientPermissionsForTrashRestore;
                case "INSUFFICIENT_PERMISSION_FOR_UPDATE_CONTENT":
                    return TransferError.InsufficientPermissionsForUpdateContent;
                case "INSUFFICIENT_PERMISSION_FOR_UPDATE_METADATA":
                    return TransferError.InsufficientPermissionsForUpdateMetadata;
                default:
                    return TransferError.InsufficientPermissionsUnknown;


            }
        }

        /// <summary>
        /// Maps a .NET/Java/native inner exception to a TransferError.
        /// </summary>
        public static TransferError ToTransferError([JetBrains.Annotations.CanBeNull]this Exception e)
        {
            // Every call logs exactly once, at the level GetLogLevelFromErrorCode chooses, with
            // the exception attached. InternalToTransferError recurses through this method for
            // inner exceptions, so a nested cause is logged once per level. Example: an otherwise
            // unmapped exception wrapping a SocketException logs NetworkError twice, first for the
            // inner exception and then for the outer one.
            TransferError errorCode = InternalToTransferError(e);

            LogEventLevel logLevel = GetLogLevelFromErrorCode(errorCode);

            App.Logger.Write(logLevel, e, "A transfer error of {errorCode}.", errorCode);

            return errorCode;
        }

        /// <summary>
        /// Only network and redirect codes are logged at Error. None, over-quota and
        /// file-size-limit codes go to Verbose, and every other code goes to Debug. The level
        /// applies on every call, including each retry.
        /// </summary>
        private static LogEventLevel GetLogLevelFromErrorCode(TransferError errorCode)
        {
            // We used to log Fatal errors on a per retry basis as we weren't sure which errors could be 
            // recoverabe, so we had to fatal error everything. Testing revealed what we thought were Transient
            // issues were the result of a bug in our uploader/downloader code.
            switch (errorCode)
            {
                case TransferError.None:
                    return LogEventLevel.Verbose;
                case TransferError.NetworkError:
                case TransferError.NetworkRedirect:
                    return LogEventLevel.Error;
                case TransferError.CloudDriveOverQuota:
                case TransferError.CloudDriveFileSizeLimitExceeded:
                    return LogEventLevel.Verbose;
                default:
                    return LogEventLevel.Debug;
            }
        }

        /// <summary>
        /// Performs the actual magic of mapping the exception or IBaseHttpResponse to a TransferError.
        /// </summary>
        /// <returns></returns>
        private static TransferError InternalToTransferError(Exception e)
        {
            // The checks form an ordered chain in which the first match wins, so moving a check
            // changes the result for any exception that matches more than one. A null exception
            // means no failure and gives None.
            if (e == null) return TransferError.None;
            
            // The JavaHost throws up AggregateException if there is a Java Exception (java is managed!, inception....)
            AggregateException ea = e as AggregateException;
            // GetBaseException descends while each aggregate has exactly one inner exception. An
            // aggregate with several inners matches none of the checks below and reaches the
            // InnerException fallback, so only its first inner exception is mapped.
            e = ea?.GetBaseException() ?? e;

            // Cancellation, deliberate skips and the create/delete fallback map to None, which
            // gives Waiting, RetryReason.None and Verbose logging.
            if (e is TaskCanceledException || e is OperationCanceledException || e is FileIgnoredException || e is FileSkippedException || e is FallbackToCreateDeleteException)
            {
                // These are not errors, so should be mapped to TransferError.None.  They chose
                // to not to upload for other reasons.

                return TransferError.None;
            }

            // Network Alert
            if (e is System.Net.Http.HttpRequestException ||
                e is WebException ||
                e is SocketException ||
                e is ProtocolViolationException ||
                e is ObservableStreamTimeoutException ||
                e is RequestTimeoutException ||
                e is ResumableFileFailedException ||
                e is ResumableFileAbortedException ||
                e is PendingNodeAbortRetryException)
            {
                // All of these become NetworkError, which is retriable and logged at Error; the
                // group includes resumable-file failures and aborts, not only transport errors.
                return TransferError.NetworkError;
            }

            if (e is RootDirectoryUploadException)
            {
                return TransferError.RootDirectoryUploaded;
            }

            if (e is NodeKindException)
            {
                return TransferError.CloudDriveNodeConflict;
            }

            if (e is FileSizeTooLargeException)
            {
                return TransferError.CloudDriveFileSizeLimitExceeded;
            }

            if (e is ResumableFileNeedsCompletionException ||
                e is ResumableFileCompletingException ||
                e is PendingNodeRetryLaterException)
            {
                // Resumable completion states and pending-node retries share NeedsCompletion. That
                // code gives the Completing statuses and RetryReason.ResumableCompleting.
                return TransferError.NeedsCompletion;
            }

            if (e is ResumableFileRetryLaterException)
            {
                // NoResumeState is retriable and has its own retry reason.
                return TransferError.NoResumeState;
            }

            if (e is FileConflictException || e is FileUploadNameConflictException)
            {
                return TransferError.FileConflict;
            }

            if (e is UnauthorizedAccessException)
            {
                return TransferError.UnauthorizedAccess;
            }

            if (e is SecurityException)
            {
                return TransferError.Security;
            }

            if (e is FileOverQuotaException)
            {
                return TransferError.CloudDriveOverQuota;
            }

            // PathTooLongException, FileNotFoundException, DirectoryNotFoundException and
            // DriveNotFoundException all derive from IOException. They must be tested before the
            // IOException block below, or they would be mapped by system error code instead.
            if (e is PathTooLongException)
            {
                // This can only happen if we failed to detect too long path earlier.
                // We want to treat these as fatal errors because retry isn't likely to fix it.
                return TransferError.PathTooLong;
            }

            if (e is FileNotFoundException)
            {
                return TransferError.FileNotFound;
            }

            if (e is DirectoryNotFoundException)
            {
                return TransferError.FolderNotFound;
            }

            if (e is DriveNotFoundException)
            {
                // This can happen if a network drive is dismounted while attempting to perform network operations on it.
                // Mapping this to DriveNotFound will cause us to retry later to see if the drive comes back.
                return TransferError.DriveNotFound;
            }

            if (e is OutOfStorageException)
            {
                return TransferError.OutOfStorage;
            }

            if (e is ObjectDisposedException)
            {
                // ObjectDisposed and SizeChangedBeforeUpload are both retriable, and each has a
                // dedicated retry reason.
                return TransferError.ObjectDisposed;
            }

            if (e is SizeChangedBeforeUploadException)
            {
                return TransferError.SizeChangedBeforeUpload;
            }

            if (e is SizeChangedDuringUploadException || e is ZeroSizeFileShouldDebounceException)
            {
                // SizeChanged is retriable. ToRetryReason intercepts these two types earlier, so
                // their retry reason is SizeChangedDuringUpload rather than Error.
                return TransferError.SizeChanged;
            }

            if(e is MultipartUploadPartFailedException || e is MultipartUploadFailedException)
            {
                // MultipartUploadFailed is not in the retriable list, so ToTransferStatus gives
                // Errored while ToSyncStatus gives Waiting.
                return TransferError.MultipartUploadFailed;
            }

            if(e is MultipartUploadAlreadyCompletedException)
            {
                return TransferError.MultipartUploadAlreadyCompleted;
            }

            if(e is MultipartUploadCompletionInProgressException)
            {
                return TransferError.MultipartUploadCompletionInProgress;
            }

            if(e is TemporaryFileAccessException)
            {
                return TransferError.TemporaryFileAccess;
            }

            // Second try at mapping exceptions thrown by the native network stack, since the inner response accompanies the ResponseDataException
            IBaseHttpResponse httpResponse = e as IBaseHttpResponse;
            // Exceptions that also implement IBaseHttpResponse carry the service's error string
            // and status, so the response overload maps them. That overload does not log; the
            // logging happens in the ToTransferError call that led here.
            if (httpResponse != null)
            {
                return httpResponse.ToTransferError();
            }

            // The event exception only wraps the real cause, so its inner exception is mapped and
            // logged through the public overload. Without an inner exception, it falls through to
            // the checks below.
            if (e is FileSystemEventException && e.InnerException != null)
            {
                return e.InnerException.ToTransferError();
            }

            if (e is AmazonNSErrorException)
            {
                var nserror = ((AmazonNSErrorException)e).Error;

                // Only Cocoa-domain errors are decoded; errors from other domains fall through to
                // the checks below.
                if (nserror.Domain == NSError.NSCocoaErrorDomain)
                {
                    // The NSError code is cast to the Cocoa error enumeration. Unlisted codes
                    // become IO, which is retriable.
                    switch ((NSCocoaError)nserror.Code)
                    {
                        case NSCocoaError.FileNoSuchFile:
                        case NSCocoaError.FileReadNoSuchFile:
                            return TransferError.FileNotFound;

                        case NSCocoaError.FileWriteOutOfSpace:
                            return TransferError.OutOfStorage;

                        case NSCocoaError.FileReadNoPermission:
                        case NSCocoaError.FileWriteNoPermission:
                            return TransferError.Security;

                        case NSCocoaError.FileReadInvalidFileName:
                        case NSCocoaError.FileWriteInvalidFileName:
                            return TransferError.InvalidCharacters;

                        case NSCocoaError.FileLocking:
                            return TransferError.FileInUse;

                        case NSCocoaError.FileReadUnknown: // This gets hit on Mojaves deep sleep and wake from deep sleep
                        default:
                            return TransferError.IO;
                    }
                }
            }

            #region IOException Mapping


            // This is forward mapping only. We generally produce IOExceptions in our internal IO layer, not by catching OS exceptions. 
            // To get more information about what the IO error is, we translate from IOException and HResult back to a platform specific exception that may have
            // an underlying OS code we can use for mapping more specific errors.

            if (e is IOException)
            {
                // The OS code is recovered from the exception by SystemErrorCodes. Every branch
                // below returns, so an IOException never reaches the inner-exception fallback.
                int errorCode = SystemErrorCodes.GetSystemErrorCodeFromException(e);
                switch (errorCode)
                {
                    // Write-protected media maps to Security, while access-denied maps to
                    // UnauthorizedAccess. IsFilePermissionException treats both as permission
                    // failures.
                    case SystemErrorCodes.ERROR_WRITE_PROTECT:
                        return TransferError.Security;
                    case SystemErrorCodes.ERROR_ACCESS_DENIED: // Maps to NTSTATUS STATUS_ACCESS_DENIED
                    case SystemErrorCodes.ERROR_CANT_ACCESS_FILE:
                        return TransferError.UnauthorizedAccess;

                    case SystemErrorCodes.ERROR_FILE_NOT_FOUND:
                    case SystemErrorCodes.ERROR_INVALID_LEVEL:
                        return TransferError.FileNotFound;

                    case SystemErrorCodes.ERROR_PATH_NOT_FOUND:
                        return TransferError.FolderNotFound;

                    case SystemErrorCodes.ERROR_DISK_FULL:
                    case SystemErrorCodes.ERROR_HANDLE_DISK_FULL:
                        return TransferError.OutOfStorage;

                    case SystemErrorCodes.ERROR_FILENAME_EXCED_RANGE:
                        return TransferError.PathTooLong;

                    // ERROR_LOCK_VIOLATION or ERROR_SHARING_VIOLATION
                    case SystemErrorCodes.ERROR_LOCK_VIOLATION:
                    case SystemErrorCodes.ERROR_SHARING_VIOLATION:
                        return TransferError.FileInUse;

                    // ERROR_NOT_READY
                    case SystemErrorCodes.ERROR_NOT_READY:
                        return TransferError.DriveNotFound;

                    case SystemErrorCodes.ERROR_ADAP_HDW_ERR:
                    case SystemErrorCodes.ERROR_BAD_FILE_TYPE:
                        return TransferError.IO;

                    // ERROR_NETNAME_DELETED - The specified network name is no longer available
                    case SystemErrorCodes.ERROR_NETNAME_DELETED:
                    case SystemErrorCodes.ERROR_BAD_NETPATH:
                    case SystemErrorCodes.ERROR_BAD_NET_NAME:
                    case SystemErrorCodes.ERROR_LOGON_FAILURE:
                        // Lost or unauthenticated network shares map to NetworkDriveNotFound,
                        // which is kept separate from the DriveNotFound used for ERROR_NOT_READY,
                        // invalid handles and seek errors.
                        return TransferError.NetworkDriveNotFound;

                    case SystemErrorCodes.ERROR_INVALID_HANDLE:
                    case SystemErrorCodes.ERROR_SEEK:
                        return TransferError.DriveNotFound;

                    default:
                        // Unrecognised OS codes are crash-logged with their HResult and treated as
                        // generic IO, which is retriable.
                        WriteCrashLog(e);
                        return TransferError.IO;
                }

            }
            #endregion

            // Any other unmatched exception is mapped by its inner cause, recursively, until an
            // exception either matches a check or has no inner exception.
            if (e.InnerException != null)
            {
                return e.InnerException.ToTransferError();
            }

            // Gets logged in ToTransferError with the original inner exception before recursion.
            WriteCrashLog(e);
            // Unknown is retriable, so an unrecognised exception is crash-logged and then retried.
            return TransferError.Unknown;
        }

        private static void WriteCrashLog(Exception e)
        {
            // The HResult is formatted in hexadecimal, so a value of 255 appears as FF.
            App.WriteCrashLog(Crash.Transfer, e, $"Unknown IO Exception with HResult:{e.HResult:X}");
        }

        private static void WriteCrashLog(IBaseHttpResponse response)
        {
            // The response is wrapped in an exception so the crash log receives an exception
            // object, as with the other overload.
            App.WriteCrashLog(Crash.Transfer, new AmazonHttpResponseException(response), "Unknown Http Response Exception");
        }

        /// <summary>
        /// Recursively unwraps the inner most AggregateException that doesn't have multiple inner exceptions.
        /// Useful for unwrapping single AggregateExceptions inside WhenAll tasks.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the innermost exception unwrapped is null.</exception>
        [NotNull]
        public static Exception TryUnwrap([NotNull] this AggregateException ex)
        {
            // Walks down while the current aggregate has exactly one inner exception, stopping at
            // the first non-aggregate or at an aggregate with several inners. Example:
            // Agg(Agg(IOException)) gives the IOException, Agg(A, B) is returned unchanged, and
            // Agg(Agg(A, B)) gives the inner two-item aggregate.
            if (ex == null) throw new ArgumentNullException(nameof(ex));

            Exception unwrappedEx = ex;
            AggregateException innerAggEx = ex;

            while (innerAggEx != null && innerAggEx.InnerExceptions.Count == 1)
            {
                // For a single-item aggregate, InnerException is that one item, so each pass moves
                // exactly one level down.
                unwrappedEx = unwrappedEx.InnerException;
                innerAggEx = unwrappedEx as AggregateException;
            }

            return unwrappedEx ?? throw new InvalidOperationException("Unwrapped exception is null.");
        }

        /// <summary>
        /// Attempts to flatten and unwrap an exception as the type speficied.  This is useful if we need to extract
        /// data out of the exception after catching AggregateException.
        /// </summary>
        [CanBeNull]
        public static T TryUnwrapAs<T>(this Exception ex) where T : Exception
        {
            // For an aggregate, the first inner exception that is a T, or contains one at any
            // depth, is unwrapped recursively. If none qualifies, FirstOrDefault gives null and
            // the result is null. A non-aggregate is simply cast with as. Example: with T as
            // WebException, Agg(IOException, Agg(WebException)) skips the IOException and returns
            // the nested WebException.
            if (ex == null) throw new ArgumentNullException(nameof(ex));

            AggregateException aggEx = ex as AggregateException;
            if (aggEx != null)
            {
                ex = aggEx.InnerExceptions
                          .Where(e => e.IsExceptionOfType<T>())
                          .Select(e => e.TryUnwrapAs<T>()).FirstOrDefault();
            }

            return ex as T;
        }

        /// <summary>
        /// Similar to the 'as' cast, except it won't return false if the inner exceptions match the type
        /// of the given AggregateException.
        /// </summary>
        public static bool IsExceptionOfType<T>(this Exception ex) where T : Exception
        {
            // Recursion follows only AggregateException.InnerExceptions; the InnerException chain
            // of ordinary exceptions is never followed. An aggregate that is itself a T also
            // matches through the final is test.
            if (ex == null) throw new ArgumentNullException(nameof(ex));

            AggregateException aggEx = ex as AggregateException;
            if (aggEx != null)
            {
                if (aggEx.InnerExceptions.Where(e => e.IsExceptionOfType<T>()).Any())
                {
                    return true;
                }
            }

            return ex is T;
        }

        public static bool IsFilePermissionException(this Exception exception)
        {
            // Direct type matches return without logging. Otherwise the full mapping runs, which
            // logs and may write a crash log, and catches wrapped or coded cases. Example: an
            // IOException carrying ERROR_ACCESS_DENIED maps to UnauthorizedAccess and gives true,
            // and so does an aggregate wrapping a SecurityException.
            if (exception == null) throw new ArgumentNullException(nameof(exception));

            if (exception is SecurityException || exception is UnauthorizedAccessException)
            {
                return true;
            }

            TransferError errorCode = exception.ToTransferError();
            if (errorCode == TransferError.Security || errorCode == TransferError.UnauthorizedAccess)
            {
                return true;
            }

            return false;
        }

        public static bool IsFilePermissionOrIOException(this Exception exception)
        {
            // A pure type test with no unwrapping and no logging. Any IOException subclass, such
            // as FileNotFoundException, counts, but an aggregate wrapping one does not.
            if (exception == null) throw new ArgumentNullException(nameof(exception));

            if (exception is SecurityException || exception is UnauthorizedAccessException || exception is IOException ||
                exception is AmazonNSErrorException || exception is NSErrorException)
            {
                return true;
            }

            return false;
        }

        public static bool IsCdsPermissionException(this Exception exception)
        {
            // The exception itself must implement IBaseHttpResponse. The same prefix test used by
            // the response mapping then decides the result, so a null ErrorType gives false.
            if (exception == null) throw new ArgumentNullException(nameof(exception));

            IBaseHttpResponse resp = exception as IBaseHttpResponse;
            return resp != null && IsResponseErrorTypePermissionError(resp);
        }

        /// <summary>
        /// Adds diagnostic data to an exception returning true if successful, otherwise false. If we already
        /// have the key, the Add will fail and this method will swallow the exception, only returning false.
        /// </summary>
        /// <returns>Returns true if the data was added or updated. Due to exceptions in the code, will return
        /// false if the key already existed.</returns>
        public static bool TryAddData(this Exception exception, object key, [CanBeNull] object value)
        {
            // Exception.Data is an IDictionary whose Add throws on a duplicate key, and the catch
            // turns that into false; any other exception from Add is swallowed the same way. When
            // Data is null, nothing is stored and the method still returns true.
            if (exception == null) throw new ArgumentNullException(nameof(exception));
            if (key == null) throw new ArgumentNullException(nameof(key));

            try
            {
                exception.Data?.Add(key, value);
                return true;
            }
            catch
            {
                // Nested exception bad.
                // ignored
                return false;
            }
        }

        public static bool IsDatabaseException(this Exception exception)
        {
            // A type test only, with no unwrapping, so a database exception nested in an aggregate
            // or held as an inner exception gives false.
            if (exception == null) throw new ArgumentNullException(nameof(exception));

            return exception is DatabaseRetryFailedException || exception is DatabaseAlreadyInTransaction || exception is DatabaseWriteLockTimeoutException || exception is SQLiteException;
        }
    }
}
