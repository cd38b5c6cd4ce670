/*
 * Three ways to stop the app: Quit tears down workers and health metrics and asks AppKit to
 * terminate, Kill ends the process at once, and Sleep only stops workers while the app keeps
 * running.
 */
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using AppKit;
using Foundation;
using System;
using System.Diagnostics;

namespace Amazon.CloudDrive.Infrastructure
{
    public class AppShutdown : NSObject, IAppShutdown
    {
        private readonly IWorkersStateMachine _workersStateMachine;
        private readonly IHealthMetricService _healthMetricService;

        public AppShutdown(IWorkersStateMachine workersStateMachine, IHealthMetricService healthMetricService)
        {
            if (workersStateMachine == null) throw new ArgumentNullException(nameof(workersStateMachine));
            if (healthMetricService == null) throw new ArgumentNullException(nameof(healthMetricService));

            _workersStateMachine = workersStateMachine;
            _healthMetricService = healthMetricService;
        }
        
        public void Quit()
        {
            App.ShuttingDown = true;

            // The exit metric is added before the health metric service shuts down two steps
            // later.
            App.AddHealthMetric(HealthMetrics.App.Exited);
            _workersStateMachine.StopAll().Wait(500);
            _healthMetricService.ShutDown();

            // Terminate is called on the main thread; from any other thread it is dispatched there
            // with InvokeOnMainThread.
            if (NSThread.Current.IsMainThread)
            {
                NSApplication.SharedApplication.Terminate(this);
            }
            else
            {
                InvokeOnMainThread(() => NSApplication.SharedApplication.Terminate(this));
            }
        }

        public void Kill()
        {
            // Unlike Quit, no workers are stopped and no metrics are shut down; only the flag and
            // the recovery-and-restart unregistration happen before the process is killed.
            App.ShuttingDown = true;
            App.UnregisterApplicationRecoveryAndRestart();
            Process.GetCurrentProcess().Kill();
        }

        public void Sleep()
        {
            // Does not set App.ShuttingDown, so the app stays up with its workers stopped.
            _workersStateMachine.StopAll().Wait(500);
        }
    }
}
