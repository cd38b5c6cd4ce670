/*
 * Where node lookups read: network, local database, or network if not in the database.
 */
namespace Amazon.CloudDrive.Services.CloudDrive;

public enum NodeSource
{
    Network,
    Database,
    NetworkIfNotInDatabase
}
