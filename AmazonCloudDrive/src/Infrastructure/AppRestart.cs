/*
 * Restarts the running macOS app. Under a lock it marks the app as shutting down, gives workers up
 * to 500 ms to stop and shuts down health metrics. It then builds an argument list from the
 * filtered startup arguments plus the caller's, and runs a bundled AppleScript through osascript
 * that quits this instance and relaunches the bundle.
 */
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using Foundation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Amazon.CloudDrive.Infrastructure
{
    public class AppRestart : IAppRestart
    {
        /// <summary>
        /// Serializes concurrent Restart calls so only one teardown and relaunch runs at a time.
        /// </summary>
        private readonly object _lock;
        private readonly IWorkersStateMachine _workersStateMachine;
        private readonly IHealthMetricService _healthMetricService;

        public AppRestart(IWorkersStateMachine workersStateMachine, IHealthMetricService healthMetricService)
        {
            if (workersStateMachine == null) throw new ArgumentNullException(nameof(workersStateMachine));
            if (healthMetricService == null) throw new ArgumentNullException(nameof(healthMetricService));

            _lock = new object();
            _workersStateMachine = workersStateMachine;
            _healthMetricService = healthMetricService;
        }

        public void Restart()
        {
            Restart(Array.Empty<string>());
        }

        public void Restart(params string[] additionalArgs)
        {
            if (additionalArgs == null) throw new ArgumentNullException(nameof(additionalArgs));

            lock (_lock)
            {
                App.ShuttingDown = true;

                // Wait(500) returns after at most 500 ms whether or not every worker has stopped;
                // the restart goes on either way.
                _workersStateMachine.StopAll().Wait(500);

                _healthMetricService.ShutDown();

                var newArgs = ArgsFilter.Filter(App.StartupArgs);

                // Add restart 'source' flag if autostart was not explicitly requested
                if (!additionalArgs.Contains($"--source-{AppStartupFlags.AutoStart}".ToLower()))
                {
                    // Inserted at index 0, ahead of the kept startup arguments and of the caller's
                    // arguments appended next.
                    newArgs.Insert(0, $"--source-{AppStartupFlags.Restart}".ToLower());
                }

                newArgs.AddRange(additionalArgs);

                var currentApplicationPath = NSBundle.MainBundle.BundlePath;
                var currentApplicationBundleId = NSBundle.MainBundle.BundleIdentifier;
                var currentApplicationArgs = string.Join(" ", newArgs);
                // Script to quit current instance and restart
                var restartQuitAppScriptPath = Path.Combine(NSBundle.MainBundle.ResourcePath, "quit_and_restart_app.scpt");

                // The empty string becomes $0 for sh -c, so $1 to $4 are the script path, bundle
                // path, bundle id and space-joined arguments; passing them as positional
                // parameters keeps their contents out of the command text the shell parses.
                NSTask.LaunchFromPath("/bin/sh", new[] { "-c", "/usr/bin/osascript \"$1\" \"$2\" \"$3\" \"$4\"", "", restartQuitAppScriptPath, currentApplicationPath, currentApplicationBundleId, currentApplicationArgs });
            }
        }
    }
}
