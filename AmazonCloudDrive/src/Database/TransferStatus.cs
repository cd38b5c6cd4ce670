using System;

using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;

namespace Amazon.CloudDrive.Database;

/// <summary>
/// These need to be unique, do not change the values here without updating DatabaseContext scripts
/// </summary>
[Dimension(MetricType.String)]
[Flags]
public enum TransferStatus
{
    /// <summary>
    /// Flags, so queries can combine states, e.g. Waiting | Retrying = 0x5. Values 0x40 and 0x80
    /// are unused.
    /// </summary>
    None        = 0x0,

    Waiting     = 0x1,
    Processing  = 0x2,
    Retrying    = 0x4,
    MultipartUploadCompleting = 0x8,
    Completing  = 0x10,
    Completed   = 0x20,
    ReusingExisting = 0x40,
    Downloaded  = 0x80,
    /// <summary>
    /// Canceled, Errored, Ignored and Skipped sit above 0x80, apart from the in-flight states.
    /// </summary>
    Canceled    = 0x100,
    Errored     = 0x200,
    Ignored = 0x400,
    
    Skipped = 0x800,
    IgnoredDueToPotentialConflictWithiOSUploads = 0x1000
}
