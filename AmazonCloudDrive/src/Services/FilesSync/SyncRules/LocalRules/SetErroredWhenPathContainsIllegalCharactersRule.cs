/*
 * Marks a cloud item errored with InvalidCharacters when its name would change on conversion to a
 * local name, serving both local and cloud rule pipelines. IsMatch filters out null, deleted and
 * unselected nodes and file system events, then compares the cloud form of the name with its local
 * form. GetOperation keeps no state from IsMatch and builds a SetStatusToErroredOperation with the
 * fixed error code.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class SetErroredWhenPathContainsIllegalCharactersRule : ILocalRule, ICloudRule
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly ILogger _logger;
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly ISyncPathMapper _syncPathMapper;
        private readonly INodeService _nodeService;
        private readonly IFileSystem _fileSystem;

        public SetErroredWhenPathContainsIllegalCharactersRule(IFilesSyncDatabase filesSyncDatabase, ILogger logger, ISelectiveSyncService selectiveSyncService,
            ISyncPathMapper syncPathMapper, INodeService nodeService, IFileSystem fileSystem)
        {
            _filesSyncDatabase = filesSyncDatabase;
            _logger = logger;
            _selectiveSyncService = selectiveSyncService;
            _syncPathMapper = syncPathMapper;
            _nodeService = nodeService;
            _fileSystem = fileSystem;
        }

        public Operation GetOperation(Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord)
        {
            return new SetStatusToErroredOperation(_filesSyncDatabase, _logger, TransferError.InvalidCharacters, _syncPathMapper, _nodeService)
            {
                CloudNode = cloudNode,
                LastSyncNode = lastSyncNode,
                FileRecord = fileSyncRecord
            };
        }

        public async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (cloudNode == null)
            {
                /* in case it is a delete event, we cannot determine any issues here */
                return false;
            }

            // Deletion is checked before selection, so deleted nodes never reach the selective
            // sync lookup.
            if (await _nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false))
            {
                return false;
            }

            bool isSelected = await _selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false);
            if (!isSelected)
            {
                return false;
            }

            // Events whose source includes FileSystem never match, even when another source flag
            // is set as well.
            if (syncEvent.EventSource.HasFlag(EventSource.FileSystem))
            {
                return false;
            }

            // The node name passes through GetCloudName and then GetLocalName; if the second step
            // alters it, the name cannot stay as it is locally, and that difference alone decides
            // the result for events without a Database source.
            string cloudName = PathEx.GetCloudName(cloudNode.Name);
            string localName = PathEx.GetLocalName(cloudName);
            bool localNameChanged = localName != cloudName;

            // Database-sourced events get two exemptions before a changed name counts.
            if (localNameChanged && syncEvent.EventSource.HasFlag(EventSource.Database))
            {
                // A record whose transfer type is Delete is left alone.
                if (fileSyncRecord?.TransferType == SyncTransferType.Delete)
                {
                    return false;
                }

                //When Invalid Characters are replaced and the record tells that the name has changed, check whether the file with the previous name already has been uploaded.
                //If its previous file with the previous name is found during download sync event than the file is not erroneous.
                bool filenamesMatch = (fileSyncRecord?.LocalName != null && fileSyncRecord.LocalName != localName);
                // The item is exempted when the record holds a LocalName different from the
                // converted name and a file still exists at its stored LocalPath; with a null
                // LocalName the Exists call is skipped.
                if (filenamesMatch && _fileSystem.Exists(fileSyncRecord.LocalPath))
                {
                    return false;
                }
            }
            // For example, a name that converts unchanged returns false, while one the conversion
            // alters returns true unless a Database exemption applied above.
            return localNameChanged;
        }
    }
}
