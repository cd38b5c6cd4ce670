/*
 * Tells a read timeout apart from a slow connection as the reason a stream timed out.
 */
namespace Amazon.CloudDrive.Helpers
{
    public enum ObservableStreamTimeoutReason
    {
        ReadTimeout,
        SlowConnection
    }
}
