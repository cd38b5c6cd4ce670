namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Handler of <see cref="ITransferEvent"/>s that is subscribed only while <see cref="IConditionalEventHandler.IsSatisfied"/> is false.
    /// </summary>
    public interface IConditionalTransferEventHandler : IConditionalEventHandler, IEventHandler<ITransferEvent>
    {
    }
}
