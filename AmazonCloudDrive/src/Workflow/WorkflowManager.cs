/*
 * Drives a sequence of startup workflow tasks whose order subclasses define through GetNextTask.
 * Run resolves each returned task type from Locator.Current and skips tasks whose ShouldRun is
 * false. It awaits the rest one by one and stops at the first one that returns false. The
 * resulting task yields true only when the sequence ends with a null type and no exception was
 * thrown.
 */
using System;
using Amazon.CloudDrive.StartupTasks;
using Autofac.Core;
using JetBrains.Annotations;
using Serilog;
using HealthMetrics = Amazon.CloudDrive.HealthMetrics;

namespace Amazon.CloudDrive.Workflow
{
    public abstract class WorkflowManager
    {
        /// <summary>
        /// Returns the next item in the workflow
        /// </summary>
        [CanBeNull]
        public abstract Type GetNextTask();

        /// <summary>
        /// Resets the workflow
        /// </summary>
        public abstract void ResetWorkflow();

        /// <summary>
        /// This default gate lets the workflow run for any non-null context; subclasses override it
        /// to skip the whole workflow.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public virtual bool ShouldRun(StartupContext args)
        {
            args.ThrowArgumentNullExceptionIfNull(nameof(args));

            return true;
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public System.Threading.Tasks.Task<bool> Run(StartupContext args)
        {
            args.ThrowArgumentNullExceptionIfNull(nameof(args));

            // A skipped workflow counts as success.
            if (!ShouldRun(args))
            {
                return System.Threading.Tasks.Task.FromResult(true);
            }

            // The loop runs on the thread pool. The continuation maps a faulted task to false, and
            // the && short-circuit keeps t.Result from being read and rethrowing the fault.
            return System.Threading.Tasks.Task
                               .Run(async () =>
                                    {
                                        // The loop ends only on a null type or a false result, so
                                        // GetNextTask must move forward on every call, including
                                        // calls for skipped tasks.
                                        while (true)
                                        {
                                            var nextTask = GetNextTask();
                                            if (nextTask == null)
                                            {
                                                break;
                                            }

                                            try
                                            {
                                                // A type that resolves to something not implementing
                                                // IWorkflowTask throws InvalidCastException, which
                                                // is not caught here and ends the run as false.
                                                var service = (IWorkflowTask)Locator.Current.GetService(nextTask);
                                                if (service == null)
                                                {
                                                    var error = $"The type {nextTask.Name} was not hooked up in AutoFac.";
                                                    throw new NotImplementedException(error);
                                                }

                                                if (!service.ShouldRun(args))
                                                {
                                                    continue;
                                                }

                                                var result = await service.Run(args);

                                                if (!result)
                                                {
                                                    return false;
                                                }
                                            }
                                            catch (DependencyResolutionException e)
                                            {
                                                // Resolution failures are rethrown as
                                                // NotImplementedException, which the continuation
                                                // turns into a false result.
                                                var error = $"The type {nextTask.Name} was not hooked up in AutoFac. {e}";
                                                throw new NotImplementedException(error);
                                            }
                                        }

                                        return true;
                                    })
                               .ContinueWith(t => t.Exception == null && t.Result);
        }
    }
}
