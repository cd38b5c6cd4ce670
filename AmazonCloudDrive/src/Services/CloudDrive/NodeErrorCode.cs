/*
 * Uppercase node error code strings, in three groups: general failures such as quota, timeouts,
 * retries, duplicates and missing nodes; permission denials; and parent-node problems.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive;

[ExcludeFromCodeCoverage]
public static class NodeErrorCode
{
    public const string NoActiveSubscriptionFound = "NO_ACTIVE_SUBSCRIPTION_FOUND";
    public const string InsufficientStorage = "INSUFFICIENT_STORAGE";
    public const string NetworkTimeout = "NETWORK_TIMEOUT";
    public const string MaxRetriesExceeded = "MAX_RETRIES_EXCEEDED";
    public const string Md5Duplicate = "MD5_DUPLICATE";
    /// <summary>
    /// Compare against the value NAME_ALREADY_EXISTS; the constant's name differs from it.
    /// </summary>
    public const string NameConflict = "NAME_ALREADY_EXISTS";
    /// <summary>
    /// Compare against the value ID_ALREADY_EXISTS; the constant's name differs from it.
    /// </summary>
    public const string LocalIdConflict = "ID_ALREADY_EXISTS";
    public const string NodeNotFound = "NODE_NOT_FOUND";

    /// <summary>
    /// Every specific permission code below begins with this prefix, so a StartsWith check on it
    /// matches all eight, for example INSUFFICIENT_PERMISSION_FOR_PURGE.
    /// </summary>
    public const string InsufficientPermissionsPrefix = "INSUFFICIENT_PERMISSION_";
    public const string InsufficientPermissionsForMove = "INSUFFICIENT_PERMISSION_FOR_MOVE";
    public const string InsufficientPermissionsForUpdateMetadata = "INSUFFICIENT_PERMISSION_FOR_UPDATE_METADATA";
    public const string InsufficientPermissionsForTrashRestore = "INSUFFICIENT_PERMISSION_FOR_TRASH_RESTORE";
    public const string InsufficientPermissionsForPurge = "INSUFFICIENT_PERMISSION_FOR_PURGE";
    public const string InsufficientPermissionsForDownload = "INSUFFICIENT_PERMISSION_FOR_DOWNLOAD";
    public const string InsufficientPermissionsForShare = "INSUFFICIENT_PERMISSION_FOR_SHARE";
    public const string InsufficientPermissionsForAddChild = "INSUFFICIENT_PERMISSION_FOR_ADD_CHILD";
    public const string InsufficientPermissionsForUpdateContent = "INSUFFICIENT_PERMISSION_FOR_UPDATE_CONTENT";

    /// <summary>
    /// These parent codes use uppercase underscore form, while UploadServiceErrorCode spells the
    /// same three in PascalCase, such as ParentNodeInTrash, so the two sets never compare equal as
    /// strings.
    /// </summary>
    public const string ParentNodeIdNotFound = "PARENT_NODE_ID_NOT_FOUND";
    public const string ParentNodeInTrash = "PARENT_NODE_IN_TRASH";
    public const string InvalidParent = "INVALID_PARENT";
}
