using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Workers
{
    /// <summary>
    /// A background worker the WorkersStateMachine starts and stops. Start and Stop return false
    /// on failure; a crash is reported through UnhandledException.
    /// </summary>
    public interface IWorker
    {
        HealthMetrics.WorkerCrash WorkerCrashMetric { get; }

        HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric { get; }

        Action<Exception> UnhandledException { get; set; }

        Task<bool> Start();

        Task<bool> Stop();
    }
}
