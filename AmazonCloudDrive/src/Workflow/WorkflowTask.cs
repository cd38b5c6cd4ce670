/*
 * Base for workflow tasks. Run applies the ShouldRun gate, treating a skipped task as success, and
 * then calls the subclass's InternalRun.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using HealthMetrics = Amazon.CloudDrive.HealthMetrics;

namespace Amazon.CloudDrive.Workflow
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public abstract class WorkflowTask : IWorkflowTask
    {

        public virtual string Name => GetType().Name; 

        public virtual Task<bool> Run(StartupTasks.StartupContext args)
        {
            args.ThrowArgumentNullExceptionIfNull(nameof(args));

            if (!ShouldRun(args))
            {
                return Task.FromResult(true);
            }

            // A faulted InternalRun task yields false instead of passing its exception on to the
            // caller.
            return InternalRun(args).ContinueWith(t => t.Exception == null ? t.Result : false);
        }

        public virtual bool ShouldRun(StartupTasks.StartupContext args)
        {
            args.ThrowArgumentNullExceptionIfNull(nameof(args));

            return true;
        }

        protected abstract Task<bool> InternalRun(StartupTasks.StartupContext args);
    }
}
