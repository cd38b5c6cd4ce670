/*
 * Sort direction mapped by QueryValue to the strings ASC and DESC.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model;

public enum SortOrder
{
    [QueryValue("ASC")]
    Ascending,

    [QueryValue("DESC")]
    Descending
}
