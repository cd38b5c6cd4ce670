using System;
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.CloudDrive.UI;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter
{
    /// <summary>
    /// A notification for the popup center. IsNew is the only settable member and marks whether the
    /// user has seen it.
    /// </summary>
    public interface INotification
    {
        Guid Id { get; }
        NotificationType Type { get; }
        DateTimeOffset? Expiration { get; }
        bool IsDismissible { get; }
        bool IsDelighter { get; }
        bool IsNew { get; set; }
        /// <summary>
        /// When false, a new notification of the same type replaces the shown one instead of adding
        /// another.
        /// </summary>
        bool AllowMultiple { get; }
        bool IsForStatusPopup { get; }
        bool CanAutoElapse { get; }
        /// <summary>
        /// Builds the user intent metric event raised when the user acts on this notification.
        /// </summary>
        UserIntentEvent CreateIntent(object parameter);
    }

    // The order of these values determine the display priority for the notifications in the status popup.
    // Ensure that values are in increasing order of priority. The highest priority should be at the bottom.
    // Please don't use negative values for these enums, they're also used internally to represent errors.
    [Dimension(MetricType.String)]
    public enum NotificationType
    {
        // Status popup notifications.
#pragma warning disable CA1707
        OverQuota = 0,
        /// <summary>
        /// The gaps between values leave room for new types at a chosen priority without
        /// renumbering.
        /// </summary>
        NearQuota = 100,
        UpdateAvailable = 1000,
        /// <summary>
        /// ThisDay ranks highest among the status popup types.
        /// </summary>
        ThisDay = 10000,
#pragma warning restore CA1707

        // Notifications not meant for the status popup window.
        Story = 100000
    }

}
