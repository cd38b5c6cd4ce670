/*
 * Decides whether a cloud folder change should move the synced local folder to trash. It matches
 * only folder nodes that have a sync record and pass the base class check, and then only if the
 * local folder holds nothing that would be lost. An empty local folder matches at once. Otherwise
 * a recursive change scan of the local path must report no change outside junk files. The move
 * itself is the late-bound MoveLocalFolderToTrashOperation handed to the base class.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  public class DeleteLocalSyncedFolderRule : DeleteLocalSyncedRuleBase
  {
    private readonly IFileSystemFilter _fileFilter;
    private readonly IFolderScannerService _folderScannerService;

    public DeleteLocalSyncedFolderRule(LateBound<MoveLocalFolderToTrashOperation> op, INodeService nodeService, IFileSystemFilter fileFilter, IFolderScannerService folderScannerService, IFileSystem fileSystem) : base(op, nodeService, fileSystem)
    {
      if (op == null) throw new ArgumentNullException(nameof(op));
      if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
      if (fileFilter == null) throw new ArgumentNullException(nameof(fileFilter));
      if (folderScannerService == null) throw new ArgumentNullException(nameof(folderScannerService));
      if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
      this._fileFilter = fileFilter;
      this._folderScannerService = folderScannerService;
    }
    public override async Task<bool> IsMatch([NotNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      if (cloudNode == null) throw new ArgumentNullException(nameof(cloudNode));
      // Without a sync record there is no local path to examine, so the rule cannot apply.
      if (fileSyncRecord == null)
      {
        return false;
      }
      if (cloudNode.Kind == "FOLDER")
      {
        var isMatch = await base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken).ConfigureAwait(false);

        if (!isMatch)
        {
          return false;
        }

        // This cheap shortcut avoids the recursive scan below when there is nothing in the folder.
        if (this._fileFilter.IsFolderEmpty(fileSyncRecord.LocalPath))
        {
          return true;
        }

        // The scan emits changed items as an observable; junk files are dropped and ToList awaits
        // the whole sequence, so a single remaining change anywhere in the tree blocks the match.
        var changes = await this._folderScannerService.Scan(new FolderScanRequest(fileSyncRecord.LocalPath) { ScanSubFolders = true, FindChanges = true, ScanChildren = true }, cancellationToken).Where(x => !this._fileFilter.IsJunkFile(x.Path)).ToList();

        return changes.Count == 0;
      }

      // Any node whose Kind is not "FOLDER" is left to other rules.
      return false;
    }
  }
}
