/*
 * Scan request for the cloud side whose Type is fixed to CloudScan; both flags default to false
 * until a caller sets them.
 */
using Amazon.CloudDrive.Services.FilesSync;

namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    public class CloudScanRequest : ISyncReconciliationRequest
    {
        #region Implementation of ISyncReconciliationRequest

        public ScanType Type => ScanType.CloudScan;

        #endregion

        public bool ForceGetChanges { get; set; }

        public bool CheckForNewFolders { get; set; }
    }
}
