using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.ManualUpload;
using Newtonsoft.Json.Linq;
using Serilog.Events;

namespace Amazon.CloudDrive.StartupTasks
{
    /// <summary>
    /// Watches the cloud change feed for nodes flagged for re-upload and re-queues the matching
    /// local upload records.
    /// </summary>
    public class ReuploadNodeHandler : IDisposable
    {
        private readonly ICloudDriveChangesService _changeService;
        private readonly IManualUploadDatabase _uploadDatabase;
        private readonly IBackupStorageService _manualStorageService;
        private IDisposable? _missingNodesSubscription;

        public ReuploadNodeHandler(
            ICloudDriveChangesService changeService,
            IManualUploadDatabase uploadDatabase,
            IBackupStorageService manualStorageService)
        {
            _changeService = changeService ?? throw new ArgumentNullException(nameof(changeService));
            _uploadDatabase = uploadDatabase ?? throw new ArgumentNullException(nameof(uploadDatabase));
            _manualStorageService = manualStorageService ?? throw new ArgumentNullException(nameof(manualStorageService));
        }
        public void Subscribe()
        {
            // Guard makes repeated calls a no-op, so only one subscription is ever active until
            // Unsubscribe clears it.
            if (_missingNodesSubscription == null)
            {
                _missingNodesSubscription = _changeService.NodesChanged
                    .Subscribe((List<JObject> changedNodes) =>
                    {
                        // Generally, dotfiles, checksum files, and placeholder files don't have all relevant nodes that we want to reupload.
                        // However, we do want to reupload duplicate files.
                        // The best way I found, that's supported for all cases is to to check for the "properties" key which isn't included in the
                        // CloudDriveChange.
                        var potentialMissingNodes = changedNodes
                            .Where(x => x["properties"] != null)
                            .ToList();

                        if (potentialMissingNodes.Any())
                        {
                            // Matching runs off the change-feed callback so database and ancestor
                            // lookups don't block delivery of later change batches; the task is
                            // not awaited.
                            Task.Run(() => HandleMissingNodes(potentialMissingNodes));
                        }
                    });
            }
        }
        public void Unsubscribe()
        {
            _missingNodesSubscription?.Dispose();
            _missingNodesSubscription = null;
        }

        private async Task HandleMissingNodes(List<JObject> potentialMissingNodes)
        {
            foreach (var node in potentialMissingNodes)
            {
                if (!IsReuploadNode(node))
                {
                    continue;
                }

                var nodeId = (string)node["id"]!;
                var nodeName = (string)node["name"]!;

                App.AddBusinessMetric(BusinessMetrics.ReuploadFileFound, eventTag: nodeId);

                // The leading % makes this a suffix match, so it can return records whose file
                // name merely ends with nodeName; the exact file-name filter below removes those.
                var folderNodes = _uploadDatabase.GetUploadsByPartialPath(partialPath: $"%{nodeName}");
                foreach (var record in folderNodes.Where(rec => Path.GetFileName(rec.Path) == nodeName))
                {
                    var fso = new ManualUploadFileSystemObject(record);
                    // The node only counts as the same file when one of its parents is the
                    // record's last ancestor folder, so a same-named file in another folder is
                    // skipped.
                    var lastAncestor = await _manualStorageService.GetOrCreateLastAncestor(fso).ConfigureAwait(false);

                    // In the event both the parent folder and the file within it are deleted and then both are recreated, we only
                    // want to reupload if it's in the same folder. We could probably fix the issue with fewer checks, but it'll take a while.
                    if (node["parents"]!.ToObject<List<string>>()?.Contains(lastAncestor.NodeId) == true)
                    {
                        App.AddBusinessMetric(BusinessMetrics.ReuploadFileMatch, eventTag: nodeId);
                        if (!File.Exists(record.Path))
                        {
                            // A record whose local file is gone stops the search for this node
                            // without trying other matching records.
                            break;
                        }

                        App.AddBusinessMetric(BusinessMetrics.ReuploadFileQueued, eventTag: nodeId);

                        // Mark the record as Waiting so the uploader knows to start the upload immediately.
                        record.UploadType = UploadType.Reupload;
                        record.Added = DateTimeOffset.UtcNow;
                        record.Status = TransferStatus.Waiting;
                        record.ErrorCode = TransferError.None;
                        record.Retries = 0;

                        // Exactly one row is expected to change; any other count is reported
                        // through Assume rather than thrown.
                        var transmittedRows = _uploadDatabase.SaveUploadRecord(record);
                        Assume.AreEqual(transmittedRows, 1, "reupload missing node", $"Failed to save {record} in the database");

                        // We already know that the file we're searching for exists in the most appropriate location.
                        // All reuploadable dupe checksums will have the same nodeID, however often Cloud Drive services create two nodes,
                        // which can cause the next steps to queue up to 2 reuploads for one dupe. Therefore, we break after queuing one successful reupload.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// True only when properties.CloudDriveDesktop is present and non-null and carries a
        /// reupload key; the key's value is never read.
        /// </summary>
        private static bool IsReuploadNode(JObject node)
        {
            var properties = node["properties"]?["CloudDriveDesktop"];
            if (properties == null || properties.Type == JTokenType.Null)
            {
                return false;
            }

            var reupload = properties["reupload"];
            return reupload != null;
        }

        public void Dispose()
        {
            Unsubscribe();
        }
    }
}
