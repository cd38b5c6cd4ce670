using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations;

/// <summary>
/// Removes the record (and its child records) from the sync database, leaving the local file and
/// the cloud node alone. ForceDelete removes it whatever state it is in.
/// </summary>
public class DeleteRecordOperation : Operation
{
    public DeleteRecordOperation([NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] ILogger logger)
        : base(filesSyncDatabase, logger)
    {
        if (filesSyncDatabase == null)
        {
            throw new ArgumentNullException(nameof(filesSyncDatabase));
        }

        if (logger == null)
        {
            throw new ArgumentNullException(nameof(logger));
        }
    }

    public bool ForceDelete { get; set; }

    protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
    {
        // A record never saved has nothing to delete.
        if (FileRecord == null || FileRecord.Id == 0)
        {
            return Task.FromResult(true);
        }

        return Task.FromResult(FilesSyncDatabase.DeleteFile(FileRecord, deleteChildren: true, forceDelete: ForceDelete));
    }

    public override bool Persist()
    {
        return true;
    }

    // The record is gone once run: nothing is saved back (Operation.Complete would insert it again).
    public override bool Complete(bool isResolved, out OperationStatus operationStatus)
    {
        operationStatus = OperationStatus.Completed;
        return true;
    }
}
