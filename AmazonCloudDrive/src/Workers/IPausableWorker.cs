using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Workers
{
    /// <summary>
    /// A worker that can be paused and resumed without being stopped, or interrupted: paused, the
    /// intermediate action run, then resumed.
    /// </summary>
    public interface IPausableWorker : IWorker
    {
        Task<bool> Pause();

        Task<bool> Resume();

        Task<bool> Interrupt(Action intermediateAction = null);
    }
}
