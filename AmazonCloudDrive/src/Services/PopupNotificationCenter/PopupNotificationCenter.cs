/*
 * Holds the live popup notifications keyed by Id and announces each addition and removal through
 * two Rx subjects. Publish stores a notification, possibly replacing an older one of the same
 * type, and settles its unread state through the event service. When the notification can auto
 * elapse, Publish also schedules a delayed Elapse. Elapse and its bulk forms remove notifications,
 * signal them, cancel their timers and raise a read event once nothing is left. One lock guards
 * both dictionaries, but subject signals and event publishing happen outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI.StatusPopup;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter
{
    public sealed class PopupNotificationCenter : IPopupNotificationCenter, IDisposable
    {
        private readonly Subject<INotification> _notificationPublished;
        private readonly Subject<INotification> _notificationElapsed;
        private readonly object _notificationLock;
        /// <summary>
        /// Live notifications by Id; every read and write goes through _notificationLock.
        /// </summary>
        private readonly IDictionary<Guid, INotification> _notifications;
        /// <summary>
        /// Cancellation sources for scheduled Elapse calls, keyed by notification Id. An entry is
        /// added in Publish and removed in Elapse.
        /// </summary>
        private readonly IDictionary<Guid, CancellationTokenSource> _cancellations;

        private readonly IAppSettings _appSettings;
        private readonly ICustomerSettings _customerSettings;
        private readonly IEventService _eventService;
        private readonly IStatusPopupWindowService _statusPopupWindowService;

        public PopupNotificationCenter(
            [NotNull] IAppSettings appSettings,
            [NotNull] ICustomerSettings customerSettings,
            [NotNull] IEventService eventService,
            [NotNull] IStatusPopupWindowService statusPopupWindowService)
        {
            if (appSettings == null)
                throw new ArgumentNullException(nameof(appSettings));
            if (customerSettings == null)
                throw new ArgumentNullException(nameof(customerSettings));
            if (eventService == null)
                throw new ArgumentNullException(nameof(eventService));
            if (statusPopupWindowService == null)
                throw new ArgumentNullException(nameof(statusPopupWindowService));
            
            _notificationPublished = new Subject<INotification>();
            _notificationElapsed = new Subject<INotification>();
            _notificationLock = new object();
            _notifications = new Dictionary<Guid, INotification>();
            _cancellations = new Dictionary<Guid, CancellationTokenSource>();

            _appSettings = appSettings;
            _customerSettings = customerSettings;
            _eventService = eventService;
            _statusPopupWindowService = statusPopupWindowService;

            // Sets the delighter tracking start only when no value is stored yet, so later
            // constructions keep the first time.
            if (!customerSettings.DelighterTrackingTime.HasValue)
            {
                customerSettings.DelighterTrackingTime = DateTimeOffset.Now;
            }
        }

        public IObservable<INotification> NotificationPublished => _notificationPublished;

        public IObservable<INotification> NotificationElapsed => _notificationElapsed;

        /// <summary>
        /// Each read returns a copy taken under the lock, so callers can enumerate it while other
        /// threads publish or elapse.
        /// </summary>
        public IEnumerable<INotification> Notifications => GetNotifications();

        public void Publish([NotNull] INotification notification)
        {
            if (notification == null)
                throw new ArgumentNullException(nameof(notification));

            // For single-instance types, a live notification of the same type decides the outcome.
            // If it has no Expiration, the new one is silently dropped; if it has one, it is
            // elapsed and the new one takes its place.
            if (!notification.AllowMultiple)
            {
                INotification existingNotification = null;
                lock (_notificationLock)
                {
                    existingNotification = _notifications.Values.FirstOrDefault(n => n.Type == notification.Type);
                }

                if (existingNotification != null)
                {
                    if (!existingNotification.Expiration.HasValue)
                        return;

                    Elapse(existingNotification);
                }
            }

            lock (_notificationLock)
            {
                // Indexing instead of Add means a notification republished with the same Id
                // overwrites its entry rather than throwing.
                _notifications[notification.Id] = notification;
            }
            
            // A notification not meant for the status popup, or one published while the popup is
            // open, is marked read at once. Otherwise an unread event is raised and IsNew stays
            // true.
            if (notification.IsNew)
            {
                if (!notification.IsForStatusPopup)
                {
                    notification.IsNew = false;
                }
                else
                {
                    if (_statusPopupWindowService.IsOpen)
                    {
                        notification.IsNew = false;
                    }
                    else
                    {
                        _eventService.Publish(new PopupNotificationUnreadEvent());
                    }
                }
            }
            // Subscribers get the notification after it is stored and its IsNew is settled.
            _notificationPublished.OnNext(notification);

            // The source is stored before scheduling so that Elapse can find and cancel it.
            // Expiration.Value relies on CanAutoElapse implying an expiration, which the base
            // default does.
            if (notification.CanAutoElapse)
            {
                var cts = new CancellationTokenSource();
                lock (_notificationLock)
                {
                    _cancellations[notification.Id] = cts;
                }

                // The scheduled Elapse is tied to cts.Token, which Elapse cancels if the
                // notification is removed earlier.
                notification.Expiration.Value.DelayedRun(() => Elapse(notification), cts.Token).ObserveFaults();
            }
        }

        public void ElapseTypes(NotificationType type)
        {
            IEnumerable<INotification> notifications = null;
            lock (_notificationLock)
            {
                // Matches are copied under the lock so that Elapse, which takes the lock itself,
                // works on a stable list afterwards.
                notifications = _notifications.Values.Where(n => n.Type == type).ToList();
            }

            if (notifications.Any())
            {
                foreach (var n in notifications.ToList())
                {
                    Elapse(n);
                }
            }
        }

        public void ElapsePredicate([NotNull] Func<INotification, bool> predicate)
        {
            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));

            IEnumerable<INotification> results = null;
            lock (_notificationLock)
            {
                // The predicate runs while the lock is held and the dictionary is being
                // enumerated, so it must not publish or elapse through this center.
                results = _notifications.Values.Where(predicate).ToList();
            }

            if (results.Any())
            {
                foreach (var n in results.ToList())
                {
                    Elapse(n);
                }
            }
        }

        /// <summary>
        /// Removal by Id makes repeat calls do nothing, for example when a timer fires after a
        /// manual elapse.
        /// </summary>
        public void Elapse([NotNull] INotification notification)
        {
            if (notification == null)
                throw new ArgumentNullException(nameof(notification));

            var found = false;
            lock (_notificationLock)
            {
                found = _notifications.Remove(notification.Id);
            }

            if (found)
            {
                // Subscribers are told after removal, so a handler that reads Notifications no
                // longer sees this one.
                _notificationElapsed.OnNext(notification);

                lock (_notificationLock)
                {
                    // An empty set means nothing is left unread, so the read event fires on each
                    // elapse that leaves the set empty.
                    if (!_notifications.Any())
                    {
                        _eventService.Publish(new PopupNotificationReadEvent());
                    }

                    CancellationTokenSource cts;
                    // When removal came early, cancelling stops the pending timer. When the timer
                    // itself triggered this call, its token is not yet cancelled, so Cancel runs
                    // here as well. The entry is then disposed and dropped.
                    if (_cancellations.TryGetValue(notification.Id, out cts))
                    {
                        if (!cts.IsCancellationRequested)
                        {
                            cts.Cancel();
                        }

                        cts.Dispose();
                        _cancellations.Remove(notification.Id);
                    }
                }
            }
        }

        private IEnumerable<INotification> GetNotifications()
        {
            lock (_notificationLock)
            {
                return _notifications.Values.ToList();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the two subjects behind NotificationPublished and NotificationElapsed.
                _notificationPublished.Dispose();
                _notificationElapsed.Dispose();
            }
        }
    }
}
