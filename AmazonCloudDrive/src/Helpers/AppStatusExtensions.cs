/*
 * Picks the status icon and message for the app's notification area from an IAppStatus snapshot.
 * It tests conditions in a fixed priority order and returns at the first match. Loss of network or
 * service outranks everything, then the cold-boot database sync. For a signed-in customer the
 * order is unread notifications, paused workers, active transfers, errors, and finally a
 * transfer-complete message. A signed-out customer gets the idle icon with an empty message.
 */
using System;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// App status extensions for presentation logic.
    /// </summary>
    public static class AppStatusExtensions
    {
        #region Public Methods

        /// <summary>
        /// Get the notification message/string to show, based on the status passed in.
        /// </summary>
        /// <param name="appStatus">Status to use for calculation.</param>
        /// <param name="customerSettings">Customer settings to use (can be null).</param>
        /// <returns>Notification message.</returns>
        public static StatusNotificationMessage GetNotificationMessage(
            this IAppStatus appStatus,
            [CanBeNull] [AllowNull] ICustomerSettings customerSettings = null)
        {
            // An extension method can be called on a null reference, so the receiver is checked
            // explicitly.
            if (appStatus == null)
            {
                throw new ArgumentNullException("appStatus");
            }

            // Network down?
            if (appStatus.IsNetworkAvailable.Equals(false))
            {
                // Checked first, so a lost network hides every other state, including signed-out
                // and paused.
                return new StatusNotificationMessage(
                    NotificationIcon.NoNetwork,
                    Strings.clouddrive_desktop_syncwindow_nonetwork);
            }

            // Service unavailable
            if (appStatus.IsServiceAvailable.Equals(false))
            {
                // Uses the same NoNetwork icon as a lost network and differs only in its message.
                return new StatusNotificationMessage(
                    NotificationIcon.NoNetwork,
                    Strings.clouddrive_desktop_syncwindow_serviceunavailable);
            }

            // Still syncing local database with cloud?
            if (appStatus.IsColdBooting)
            {
                // Tested before sign-in, so cold booting is reported even when no customer is
                // signed in.
                return new StatusNotificationMessage(
                    NotificationIcon.Processing,
                    Strings.clouddrive_desktop_contextmenu_message_getchanges);
            }

            // Customer signed-in?
            if (appStatus.IsCustomerSignedIn)
            {
                // Unread notifications?
                if (customerSettings?.EnableNotificationBadging == true &&
                    appStatus.HasUnreadNotifications)
                {
                    // Shown only when settings were passed and badging is enabled. With null
                    // settings the comparison to true is false, so unread notifications fall
                    // through to the paused check.
                    return new StatusNotificationMessage(
                        NotificationIcon.UnreadNotifications,
                        Strings.clouddrive_desktop_contextmenu_message_unreadnotifications);
                }

                // Paused?
                if (appStatus.WorkersStateMachine.GlobalState.Equals(AggregatedWorkerState.Paused))
                {
                    // Paused outranks transfers and errors, so a paused state with pending
                    // transfers still shows Paused.
                    return new StatusNotificationMessage(
                        NotificationIcon.Paused,
                        Strings.clouddrive_desktop_syncwindow_syncpaused);
                }

                // Transferring anything?
                if (appStatus.IsTransferring)
                {
                    // Shares the Processing icon with cold boot but has its own message.
                    return new StatusNotificationMessage(
                        NotificationIcon.Processing,
                        Strings.clouddrive_desktop_statuswindow_statusprocessing);
                }

                // Any errors?
                if (appStatus.TotalErroredCount > 0)
                {
                    // Errors show only when nothing is transferring. For example, 3 errored items
                    // during an active transfer still show Processing.
                    return new StatusNotificationMessage(
                        NotificationIcon.Errored,
                        Strings.clouddrive_desktop_statuswindow_errors);
                }

                // Transfers are complete
                return new StatusNotificationMessage(
                    NotificationIcon.Synced,
                    Strings.clouddrive_desktop_contextmenu_message_transfercomplete);
            }

            // Customer signed out
            return new StatusNotificationMessage(NotificationIcon.Idle, string.Empty);
        }

        #endregion
    }
}
