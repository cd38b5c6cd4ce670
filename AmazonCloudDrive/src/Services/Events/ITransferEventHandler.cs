using System;

namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Handler of <see cref="ITransferEvent"/>s; EventHandlerWorker subscribes every registered one.
    /// </summary>
    public interface ITransferEventHandler : IEventHandler<ITransferEvent>, IObserver<ITransferEvent>, IDisposable
    {
    }
}
