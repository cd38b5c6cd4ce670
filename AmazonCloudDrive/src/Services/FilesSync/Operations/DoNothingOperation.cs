/*
 * An operation whose run, persist, suspend and complete steps all report success without touching
 * the database or the disk, with Complete setting status Completed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations;

public class DoNothingOperation : Operation
{
    public DoNothingOperation([NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] ILogger logger)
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

    protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
    {
        // Returns an already completed task, so nothing is awaited.
        return Task.FromResult(true);
    }

    public override bool Persist()
    {
        return true;
    }

    protected override bool Suspend(Exception exc)
    {
        // Reports success for any exception without saving state.
        return true;
    }

    public override bool Complete(bool isResolved, out OperationStatus operationStatus)
    {
        operationStatus = OperationStatus.Completed;
        return true;
    }
}
