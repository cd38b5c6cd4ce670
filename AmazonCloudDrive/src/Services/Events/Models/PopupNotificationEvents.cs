/*
 * Pair of events that fix the Unread flag through their constructors: the unread event sets it to
 * true and the read event to false, so the flag always matches the type.
 */
namespace Amazon.CloudDrive.Services.Events.Models
{
    public abstract class PopupNotificationEvent : ICloudDriveEvent
    {
        public PopupNotificationEvent(bool unread)
        {
            Unread = unread;
        }

        public bool Unread { get; }
    }

    public class PopupNotificationUnreadEvent : PopupNotificationEvent
    {
        public PopupNotificationUnreadEvent() : base(true)
        {
        }
    }

    public class PopupNotificationReadEvent : PopupNotificationEvent
    {
        public PopupNotificationReadEvent() : base(false)
        {
        }
    }
}
