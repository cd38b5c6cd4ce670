using Autofac;
using Splat;
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks
{
    /// <summary>
    /// Used to force an object which might normally be lazy loaded to preload at a specific point in the application execution.
    /// </summary>
    public class WarmUpTask<T> : StartupTask
    {
        /// <summary>
        /// There is no Name override here, so logs show this task type's own generic name.
        /// </summary>
        protected override Task<bool> InternalShouldRun(StartupContext args)
        {
            return Task.FromResult(typeof (T).ShouldRunAtStartup());
        }

        protected override Task InternalRun(StartupContext args)
        {
            var type = typeof (T);
            // The resolved instance is dropped, so the only lasting effect is what the container
            // keeps after creating it.
            var obj = Locator.Current.GetService(type);
            if (obj == null)
            {
                throw new NotImplementedException("The type \"" + type.Name + "\" was not hooked up in AutoFac.");
            }

            return Task.FromResult(0);
        }
    }
}
