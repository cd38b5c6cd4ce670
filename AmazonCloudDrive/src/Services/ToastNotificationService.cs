/*
 * Shows app notifications through the macOS user notification center and runs a notification's
 * Action when the user activates it. Publish tags each native notification with a fresh GUID and
 * keeps the managed notification in a map under that GUID. The center calls back into this
 * delegate on activation and hands the GUID back, so the matching Action can be found. A
 * notification with a DedupeId is skipped while one with the same DedupeId is still delivered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using JetBrains.Annotations;
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Service responsible for publishing system notifications to Mac OS notification center
    /// </summary>
    [UsedImplicitly]
	public class ToastNotificationService : NSUserNotificationCenterDelegate, IToastNotificationService
	{
		private readonly NSUserNotificationCenter _notificationCenter;
		/// <summary>
		/// Holds notifications that have been delivered but not yet activated, keyed by the GUID
		/// stored under NotificationGuidKey. Publishing and activation both lock on this map.
		/// </summary>
		private readonly Dictionary<string, IToastNotification> _notifications;
		private static readonly NSString NotificationGuidKey = new("NotificationGuidKey");
        private static readonly NSString DedupeIdKey = new("DedupeIdKey");

        public ToastNotificationService()
		{
			_notificationCenter = NSUserNotificationCenter.DefaultUserNotificationCenter;
			// Registering as the delegate routes ShouldPresentNotification and
			// DidActivateNotification to this instance.
			_notificationCenter.Delegate = this;
			_notifications = new Dictionary<string, IToastNotification>();
		}

		public bool Publish(IToastNotification notification)
		{
			if (notification == null) throw new ArgumentNullException(nameof(notification));

			lock (_notifications)
			{
				if (ShouldSkipNotification(notification))
				{
					// A skipped notification is neither stored nor delivered, and the caller
					// learns this from the false result.
					return false;
				}

				var guidString = Guid.NewGuid().ToString();
                _notifications.Add(guidString, notification);

                var notif = CreateNativeNotification(notification, guidString);
                _notificationCenter.DeliverNotification(notif);
			}

			return true;
		}

        private bool ShouldSkipNotification(IToastNotification notification)
        {
            if (notification.DedupeId is null) 
            {
                return false;
            }

            var deliveredNotifications = _notificationCenter.DeliveredNotifications;
            // Compares against the notifications the center still lists. A missing list or missing
            // UserInfo counts as not shown.
            var isAlreadyShown = deliveredNotifications?.Any(delivered => (string?)(delivered.UserInfo?[DedupeIdKey] as NSString) == notification.DedupeId) ?? false;
            return isAlreadyShown;
        }

        private NSUserNotification CreateNativeNotification(IToastNotification notification, string guidString)
        {
            var notif = new NSUserNotification
            {
                Title = notification.Title,
                InformativeText = notification.Message,
                SoundName = (string)NSUserNotification.NSUserNotificationDefaultSoundName,
            };
            if (notification.ActionButtonText is not null)
            {
                notif.HasActionButton = true;
                notif.ActionButtonTitle = notification.ActionButtonText;
            }
            else
            {
                notif.HasActionButton = false;
            }
            
            var dictionary = new NSMutableDictionary
            {
                [NotificationGuidKey] = (NSString)guidString
            };
            if (notification.DedupeId is not null)
            {
                dictionary[DedupeIdKey] = (NSString)notification.DedupeId;
            }

            notif.UserInfo = new NSDictionary(dictionary);
            notif.DeliveryDate = NSDate.Now;
            return notif;
        }

        public override bool ShouldPresentNotification(NSUserNotificationCenter center, NSUserNotification notification)
        {
            if (center == null) throw new ArgumentNullException(nameof(center));
            if (notification == null) throw new ArgumentNullException(nameof(notification));

            // Returning true asks the center to show the banner even while the app is frontmost.
            return true;
        }

        public override void DidActivateNotification(NSUserNotificationCenter center, NSUserNotification notification)
		{
            if (center == null) throw new ArgumentNullException(nameof(center));
            if (notification == null) throw new ArgumentNullException(nameof(notification));

            lock (_notifications)
			{
				if (notification.ActivationType == NSUserNotificationActivationType.None)
				{
					// Activations of type None leave both the map entry and the delivered
					// notification untouched.
					return;
				}

				if (notification.UserInfo is { } info)
				{
					var guid = (NSString)info.ObjectForKey(NotificationGuidKey);
					var guidString = (string)guid!;

					if (_notifications.TryGetValue(guidString, out var balloon))
					{
						// The entry is removed before Action runs, so each notification's action
						// fires at most once.
						_notifications.Remove(guidString);
						balloon.Action();
					}
				}

				// Clears the notification from the center after handling, which also stops it from
				// matching a later DedupeId check.
				_notificationCenter.RemoveDeliveredNotification(notification);
			}		
		}
	}
}
