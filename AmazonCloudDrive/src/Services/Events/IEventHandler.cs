/*
 * Generic contract to subscribe to and unsubscribe from an event observable.
 */
using System;

namespace Amazon.CloudDrive.Services.Events;

public interface IEventHandler<TEvent>
{
    void Subscribe(IObservable<TEvent> provider);

    void Unsubscribe();
}
