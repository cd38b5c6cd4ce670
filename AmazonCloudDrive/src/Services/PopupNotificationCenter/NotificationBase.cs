using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

using Amazon.CloudDrive.UI;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter
{
    [ExcludeFromCodeCoverage]
    public abstract class NotificationBase : INotification
    {
        /// <summary>
        /// A null id gets a fresh Guid; a non-null id must be in a Guid format. This lets a
        /// notification rebuilt from JSON keep the id it was saved with.
        /// </summary>
        public NotificationBase(
            NotificationType type,
            [CanBeNull] DateTimeOffset? expiration,
            string id = null)
        {
            // new Guid(id) throws FormatException when id is not in a Guid format.
            Id = id == null ? Guid.NewGuid() : new Guid(id);
            Type = type;
            IsNew = true;
            Expiration = expiration;
        }

        public Guid Id { get; }

        public NotificationType Type { get; }

        public bool IsNew { get; set; }

        /// <summary>
        /// Gets the expiration time for the notification, or null if it does not expire.
        /// </summary>
        [CanBeNull]
        public DateTimeOffset? Expiration { get; }

        /// <summary>
        /// Gets a value indicating whether this notification is for the status popup
        /// </summary>
        public virtual bool IsForStatusPopup => true;

        public abstract bool IsDismissible { get; }

        public abstract bool IsDelighter { get; }

        public abstract bool AllowMultiple { get; }

        /// <summary>
        /// By default, only notifications with an expiration are scheduled for automatic removal by
        /// the center.
        /// </summary>
        public virtual bool CanAutoElapse => Expiration.HasValue;

        public abstract UserIntentEvent CreateIntent([CanBeNull] object parameter);
    }
}
