/*
 * Decides whether a startup type may run, from its RunContext attribute, the current AppMode read
 * from customer settings, and whether StartupTaskManager has already run.
 */
using System.Linq;
using System;
using System.Linq.Expressions;
using System.Reflection;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Workers;
using ReactiveUI;
using Splat;

namespace Amazon.CloudDrive.StartupTasks
{
    public static class StartupExtensions
    {
        private static Mutable<ICustomerSettings> _customerSettings;
        
        /// <summary>
        /// The Mutable is resolved from Splat once and cached, but invoked on each access, so the
        /// current settings value is read every time.
        /// </summary>
        private static ICustomerSettings CustomerSettings => (_customerSettings ??=
            Locator.Current.GetService<Mutable<ICustomerSettings>>()).Invoke();
        
        public static AppMode AppMode => CustomerSettings?.AppMode ?? Infrastructure.CustomerSettings.DefaultAppMode;

        public static bool ShouldRunAtStartup(this Type targetType)
        {
            Guard.NotNull(targetType, nameof(targetType));

            var isWorker = typeof(IWorker).IsAssignableFrom(targetType);
            var attrs = targetType.GetCustomAttributes(typeof(RunContextAttribute), true)
                .Cast<RunContextAttribute>().ToArray();

            // Without the attribute, workers always run and other types run only before the
            // manager has run.
            if (!attrs.Any()) return isWorker || !StartupTaskManager.HasRun;

            var attr = attrs[0];
            var supportsInitialMode = attr.Mode == AppMode.All || (AppMode & attr.Mode) > 0;
            var runFrequencyToUse = isWorker ? RunFrequency.Always : attr.Frequency;
            // Workers count as Always; for example, a non-worker with Frequency FirstTime after
            // HasRun yields false whatever its mode.
            var supportsInitialFrequency = !StartupTaskManager.HasRun || runFrequencyToUse == RunFrequency.Always;
            return supportsInitialMode && supportsInitialFrequency;
        }
    }
}
