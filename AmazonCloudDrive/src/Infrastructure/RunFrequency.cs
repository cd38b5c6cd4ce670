/*
 * Two run frequencies, FirstTime (0) and Always (1), valued by declaration order.
 */
namespace Amazon.CloudDrive.Infrastructure;

public enum RunFrequency
{
    FirstTime,
    Always
}
