namespace Amazon.CloudDrive.Services.Schedules;

/// <summary>
/// Type of scanning phase BackupScanner is in.
/// </summary>
public enum BackupScanType
{
    /// <summary>
    /// QuickScan is cheaper but depends on the server's timestamps being right.
    /// </summary>
    QuickScan, // Uses the timestamp from LastModifiedDate property and caches portions of uploaded files in DB to detect changes
    /// <summary>
    /// DeepScan ignores server timestamps and costs more, so use it when QuickScan may miss
    /// changes.
    /// </summary>
    DeepScan   // Scans and calculates LastModifiedDate in local database and uses it to detect changes (No consideration of the timestamp returned from the server)
}
