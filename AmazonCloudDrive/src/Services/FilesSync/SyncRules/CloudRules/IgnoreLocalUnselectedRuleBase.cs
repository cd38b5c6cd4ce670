/*
 * Decides whether a local file or folder that is on disk but outside the sync selection should be
 * ignored rather than uploaded. IsMatch filters on the record's target type, skips records already
 * ignored, checks the disk, then asks the selective sync service about the record and, when a
 * cloud node is known, about the node. Derived classes fix the target type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
  /// <summary>
  /// The shared match of the file and folder rules of this name: TargetType picks the side.
  /// </summary>
  public abstract class IgnoreLocalUnselectedRuleBase : LocalRule
  {
    private readonly ISelectiveSyncService _selectiveSyncService;
    private readonly IFileSystem _fileSystem;

    private readonly TargetType _targetType;

    protected IgnoreLocalUnselectedRuleBase(LateBound<Operation> op, ISelectiveSyncService selectiveSyncService, IFileSystem fileSystem, TargetType targetType) : base(op)
    {
      this._targetType = targetType;
      if (op == null) throw new ArgumentNullException(nameof(op));
      if (selectiveSyncService == null) throw new ArgumentNullException(nameof(selectiveSyncService));
      if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
      this._selectiveSyncService = selectiveSyncService;
      this._fileSystem = fileSystem;
    }

    public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
    {
      // A record with no local path or of the other target type is not this rule's to judge.
      if (fileSyncRecord?.LocalPath == null || fileSyncRecord.TargetType != this._targetType)
      {
        return false;
      }

      // Already ignored records are left to IgnoredRecordRule.
      if (fileSyncRecord.Status == SyncStatus.Ignored)
      {
        return false;
      }

      // An item no longer on disk leaves nothing to keep.
      if (!this._fileSystem.Exists(fileSyncRecord.LocalPath))
      {
        return false;
      }

      // Left out either by its local path or by its cloud folder.
      var selected = this._selectiveSyncService.IsRecordSelected(fileSyncRecord)
                     && (cloudNode == null || await this._selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false));

      // Example: the record is selected but its cloud node sits in an unselected folder, so
      // selected is false and the rule matches. With a null cloud node, only the record's
      // selection counts, and IsNodeSelected is never awaited.
      return !selected;
    }
  }
}
