/*
 * Chooses the sort direction; Ascending is zero and therefore the default.
 */
namespace Amazon.CloudDrive.Database.ManualUpload;

public enum Order
{
    Ascending,
    Descending
}
