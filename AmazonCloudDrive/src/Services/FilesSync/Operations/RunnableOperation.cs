using System;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// An operation ready to run, with the sync context it runs in; the sync worker runs these in
    /// parallel as the context hands them out.
    /// </summary>
    public class RunnableOperation
    {
        public RunnableOperation(Operation operation, ISyncContext context)
        {
            Operation = operation ?? throw new ArgumentNullException(nameof(operation));
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public Operation Operation { get; }

        public ISyncContext Context { get; }

        public override string ToString() => Operation.ToString();
    }
}
