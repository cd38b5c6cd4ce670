/*
 * Account lifecycle states; NONE is the zero default value.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model;

public enum AccountInfoStatus
{
    NONE,
    PRECREATED,
    ACTIVE,
    LOCKED,
    DELETE_IN_PROGRESS,
    REPARTITIONING_TO_BE_DELETED,
    MIGRATED,
    ERROR
}
