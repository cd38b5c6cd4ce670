/*
 * A status popup command that dismisses the notification it receives as its parameter: it can run
 * only for a dismissible notification, and running it records a dismissal business metric tagged
 * with the notification's type, then has the notification center elapse it.
 */
using System;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.UI.Commands;

namespace Amazon.CloudDrive.UI.StatusPopup
{
    /// <summary>
    /// Dismisses a status popup notification: the notification center elapses it, so it leaves
    /// the popup.
    /// </summary>
    public class DismissNotificationCommand : CommandBase
    {
        private readonly IPopupNotificationCenter _popupNotificationCenter;

        public DismissNotificationCommand(IPopupNotificationCenter popupNotificationCenter)
        {
            _popupNotificationCenter = popupNotificationCenter ?? throw new ArgumentNullException(nameof(popupNotificationCenter));
        }

        /// <summary>
        /// Null, a non-notification object, or a notification that is not dismissible all give
        /// false.
        /// </summary>
        public override bool CanExecute(object parameter) => parameter is INotification { IsDismissible: true };

        public override void Execute(object parameter)
        {
            if (parameter is not INotification notification)
            {
                throw new ArgumentException("A notification is expected.", nameof(parameter));
            }

            App.AddBusinessMetric(BusinessMetrics.Dismissed, 1, notification.Type.ToString());
            _popupNotificationCenter.Elapse(notification);
        }
    }
}
