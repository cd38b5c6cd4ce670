using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive.StartupTasks
{
    /// <summary>
    /// Boot timing: the startup steps below start and stop the stopwatches; the first window
    /// shown stops the window-launched one and SendBootMetricsEventHandler reports the boot time
    /// less the time spent in onboarding.
    /// </summary>
    public static class BootPerformanceTasks
    {
        private static readonly Stopwatch BootStopwatch = new Stopwatch();
        private static readonly Stopwatch WindowLaunchedStopwatch = new Stopwatch();
        private static readonly Stopwatch OnboardingStopwatch = new Stopwatch();

        public static TimeSpan? BootTime { get; private set; }

        public static TimeSpan? OnBoardingTime { get; private set; }

        /// <summary>
        /// True when the cloud database had never finished a get-changes pass at start.
        /// </summary>
        public static bool? ColdBoot { get; private set; }

        public static TimeSpan WindowLaunchedTime => WindowLaunchedStopwatch.Elapsed;

        public static void StopBootStopwatch()
        {
            if (!BootStopwatch.IsRunning) return;

            BootStopwatch.Stop();
            BootTime = BootStopwatch.Elapsed;
        }

        /// <summary>
        /// True only for the caller that stopped it, so the launch time is reported once.
        /// </summary>
        public static bool StopWindowLaunchedStopwatch()
        {
            lock (WindowLaunchedStopwatch)
            {
                if (!WindowLaunchedStopwatch.IsRunning) return false;

                WindowLaunchedStopwatch.Stop();
                return true;
            }
        }

        public class StartBootStopwatchTask : StartupTask
        {
            protected override Task InternalRun(StartupContext args)
            {
                BootTime = null;
                BootStopwatch.Restart();
                return Task.CompletedTask;
            }
        }

        public class StartWindowLaunchedStopwatchTask : StartupTask
        {
            protected override Task InternalRun(StartupContext args)
            {
                WindowLaunchedStopwatch.Restart();
                return Task.CompletedTask;
            }
        }

        public class IsColdBootTask : StartupTask
        {
            private readonly ICloudDriveDatabase _cloudDriveDatabase;

            public IsColdBootTask(ICloudDriveDatabase cloudDriveDatabase)
            {
                _cloudDriveDatabase = cloudDriveDatabase ?? throw new ArgumentNullException(nameof(cloudDriveDatabase));
            }

            protected override Task InternalRun(StartupContext args)
            {
                ColdBoot = !_cloudDriveDatabase.GetChangesColdBootTime.HasValue;
                return Task.CompletedTask;
            }
        }

        public class StartOnboardingStopwatchTask : StartupTask
        {
            protected override Task InternalRun(StartupContext args)
            {
                OnboardingStopwatch.Restart();
                return Task.CompletedTask;
            }
        }

        public class StopOnboardingStopwatchTask : StartupTask
        {
            protected override Task InternalRun(StartupContext args)
            {
                OnboardingStopwatch.Stop();
                OnBoardingTime = OnboardingStopwatch.Elapsed;
                return Task.CompletedTask;
            }
        }
    }
}
