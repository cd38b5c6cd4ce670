using Autofac;
using Splat;
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Workers;

namespace Amazon.CloudDrive.StartupTasks
{
    /// <summary>
    /// Lets you force an injection of a worker so that it's constructor gets called.
    /// Normally, this is a service that gets a load started with the first injection and this forces the first injection.
    /// </summary>
    public class WorkerWarmupTask<T> : StartupTask where T : IWorker
    {
        /// <summary>
        /// Logs use the worker's name rather than this generic type's name.
        /// </summary>
        public override string Name => typeof (T).Name;

        protected override Task<bool> InternalShouldRun(StartupContext args)
        {
            return Task.FromResult(typeof (T).ShouldRunAtStartup());
        }

        /// <summary>
        /// Resolving the worker runs its constructor, which is the step's only effect. The instance
        /// is not kept or started here.
        /// </summary>
        protected override Task InternalRun(StartupContext args)
        {
            var type = typeof (T);
            var obj = Locator.Current.GetService(type);
            if (obj == null)
            {
                throw new NotImplementedException("The type \"" + type.Name + "\" was not hooked up in AutoFac.");
            }

            return Task.FromResult(0);
        }
    }
}
