using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Bus of transfer record changes (<see cref="ITransferEvent"/>).
    /// </summary>
    public interface ITransferEventService : IEventServiceBase<ITransferEvent>
    {
    }
}
