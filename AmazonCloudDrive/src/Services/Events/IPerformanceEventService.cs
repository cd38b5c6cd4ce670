using Amazon.CloudDrive.Services.Events.Models;

namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Bus of transfer performance events (<see cref="IPerformanceEvent"/>).
    /// </summary>
    public interface IPerformanceEventService : IEventServiceBase<IPerformanceEvent>
    {
    }
}
