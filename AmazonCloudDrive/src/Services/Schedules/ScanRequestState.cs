namespace Amazon.CloudDrive.Services.Schedules;

/// <summary>
/// State of a specific scan request.
/// </summary>
public enum ScanRequestState
{
    /// <summary>
    /// Lifecycle of a scan request, in the order it moves through.
    /// </summary>
    NotRequested,
    Queued,
    Dequeued
}
