/*
 * Base for single-instance, dismissible, non-delighter notifications shown as an icon, a message
 * and an action text. Subclasses supply those three and the intent. No id is passed down, so each
 * instance gets a new Guid.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter
{
    [ExcludeFromCodeCoverage]
    public abstract class TextNotification : NotificationBase
    {
        protected TextNotification(
            NotificationType type,
            [CanBeNull] DateTimeOffset? expiration = null)
            : base(type, expiration)
        {
        }

        public override bool IsDismissible => true;

        public override bool IsDelighter => false;

        public override bool AllowMultiple => false;

        public abstract NotificationIcon Icon { get; }

        public abstract string MessageText { get; }

        public abstract string IntentText { get; }
    }
}
