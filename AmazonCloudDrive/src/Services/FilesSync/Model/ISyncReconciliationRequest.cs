/*
 * Request for a sync reconciliation, identified by its scan type.
 */
using System;

namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    public interface ISyncReconciliationRequest
    {
        ScanType Type { get; }
    }
}
