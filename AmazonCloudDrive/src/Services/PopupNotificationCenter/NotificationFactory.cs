/*
 * Builds one of the two quota notifications from a NotificationType, with IsNew taken from the
 * caller. Every other type throws ArgumentException, including Story, ThisDay and UpdateAvailable.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Quota;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter
{
    [ExcludeFromCodeCoverage]
    public static class NotificationFactory
    {
        [JetBrains.Annotations.NotNull]
        public static INotification Create(
            NotificationType type,
            bool isNew = false)
        {
            switch (type)
            {
                case NotificationType.OverQuota:
                    // The object initializer runs after the NotificationBase constructor has set
                    // IsNew to true, so the result holds isNew instead, which is false by default.
                    return new AccountOverQuotaNotification {
                        IsNew = isNew
                    };
                case NotificationType.NearQuota:
                    return new AccountNearQuotaNotification {
                        IsNew = isNew
                    };
                default:
                    throw new ArgumentException(
                        $"Unsupported factory notification type '{type}'", nameof(type));
            }
        }
    }
}
