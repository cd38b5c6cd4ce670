/*
 * Pairs a notification with a non-null parameter so that Generate can later ask that notification
 * for its intent. Both values are checked at construction, and Generate throws
 * InvalidOperationException if the notification returns null.
 */
using System;
using JetBrains.Annotations;

using Amazon.CloudDrive.UI;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter
{
    public sealed class NotificationPayload
    {
        [NotNull]
        private readonly object _parameter;

        public NotificationPayload(
            [NotNull] INotification notification, 
            [NotNull] object parameter)
        {
            if (notification == null)
                throw new ArgumentNullException(nameof(notification));
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));

            Notification = notification;

            _parameter = parameter;
        }

        [NotNull]
        public INotification Notification { get; }

        [NotNull]
        public UserIntentEvent Generate()
        {
            // The stored parameter is passed on unchanged, and each notification type decides how
            // to read it; for example, ThisDayNotification casts it to int.
            var ev = Notification.CreateIntent(_parameter);
            if (ev == null)
                throw new InvalidOperationException(nameof(ev));

            return ev;
        }
    }
}
