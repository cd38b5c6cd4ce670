/*
 * Publishes notifications and elapses them by instance, by NotificationType or by predicate.
 * Publishing and elapsing are each exposed as an observable stream, the current notifications are
 * enumerable, and the center is disposable.
 */
using System;
using System.Collections.Generic;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter
{
    public interface IPopupNotificationCenter : IDisposable
    {
        IObservable<INotification> NotificationPublished { get; }
        IObservable<INotification> NotificationElapsed { get; }
        IEnumerable<INotification> Notifications { get; }
        void Publish(INotification notification);
        void ElapseTypes(NotificationType type);
        void ElapsePredicate(Func<INotification, bool> predicate);
        void Elapse(INotification notification);
    }
}
