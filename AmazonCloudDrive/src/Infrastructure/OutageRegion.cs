/*
 * Region values NA, FE, EU and ALL, numbered 0 to 3 by declaration order.
 */
namespace Amazon.CloudDrive.Infrastructure;

public enum OutageRegion
{
    NA,
    FE,
    EU,
    ALL
}
