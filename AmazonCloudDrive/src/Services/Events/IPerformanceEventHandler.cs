using System;
using Amazon.CloudDrive.Services.Events.Models;

namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Handler of <see cref="IPerformanceEvent"/>s; EventHandlerWorker subscribes every registered one.
    /// </summary>
    public interface IPerformanceEventHandler : IEventHandler<IPerformanceEvent>, IObserver<IPerformanceEvent>, IDisposable
    {
    }
}
