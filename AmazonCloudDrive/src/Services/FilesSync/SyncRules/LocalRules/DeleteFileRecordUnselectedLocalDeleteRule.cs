/*
 * Matches a local delete event for a sync record that selective sync has excluded and whose local
 * path is absent or no longer on disk, pairing that case with the DeleteRecordOperation given to
 * the LocalRule base.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class DeleteFileRecordUnselectedLocalDeleteRule : LocalRule
    {
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly IFileSystem _fileSystem;

        public DeleteFileRecordUnselectedLocalDeleteRule([NotNull] LateBound<DeleteRecordOperation> op, ISelectiveSyncService selectiveSyncService, IFileSystem fileSystem) : base(op)
        {
            _selectiveSyncService = selectiveSyncService;
            _fileSystem = fileSystem;
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [NotNull]FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            bool isSelected = _selectiveSyncService.IsRecordSelected(fileSyncRecord);
            // A record with no LocalPath counts as missing without probing the file system; the
            // null-conditional guards only this line, since the record was already handed to
            // IsRecordSelected above.
            bool isMissing = fileSyncRecord?.LocalPath == null || (!_fileSystem.Exists(fileSyncRecord.LocalPath));
            // All three checks run before the event type is tested, so a Delete event on an
            // unselected record whose file is gone yields true, while the same event with the file
            // still present yields false.
            return Task.FromResult(syncEvent.ChangeType == ChangeType.Delete && !isSelected && isMissing);
        }
    }
}
