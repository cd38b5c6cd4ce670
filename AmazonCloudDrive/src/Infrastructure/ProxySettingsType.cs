/*
 * Proxy modes of none, auto-detect or manual, numbered 0 to 2 by order.
 */
namespace Amazon.CloudDrive.Infrastructure;

public enum ProxySettingsType
{
    NoProxy,
    AutoDetect,
    Manual
}
