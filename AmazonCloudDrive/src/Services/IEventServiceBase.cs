using System;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    ///     Represents a event service that will generate the events configured in <see cref="EventServiceFactoryModule" />.
    /// </summary>
    /// <typeparam name="TEvent"></typeparam>
    public interface IEventServiceBase<TEvent> : IObservable<TEvent>
    {
        /// <summary>
        /// Publishes an event to subscribers of this observable.
        /// </summary>
        void Publish(TEvent @event);
    }
}
