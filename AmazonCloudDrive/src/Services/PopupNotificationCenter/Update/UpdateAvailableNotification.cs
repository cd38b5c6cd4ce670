/*
 * Single-instance, dismissible notification announcing an available update, with an information
 * icon, its message and an update-now action. It keeps the IUpdateSettings it was built with. Each
 * CreateIntent call hands them to a new UpdateAppEvent and ignores the parameter. Built without an
 * expiration, it never auto elapses.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.Update
{
    [ExcludeFromCodeCoverage]
    public sealed class UpdateAvailableNotification
        : TextNotification
    {
        private readonly IUpdateSettings _settings;

        public UpdateAvailableNotification(IUpdateSettings settings)
            : base(NotificationType.UpdateAvailable)
        {
            // The settings are stored without a null check and are read only in CreateIntent.
            _settings = settings;
        }

        public override NotificationIcon Icon => NotificationIcon.Information;

        public override string MessageText => Strings.clouddrive_desktop_statuspopup_notification_updateavailable;

        public override string IntentText => Strings.clouddrive_desktop_statuspopup_notification_updatenow;

        public override UserIntentEvent CreateIntent([CanBeNull] object parameter)
        {
            var updateEvent = new UpdateAppEvent(_settings);
            if (updateEvent == null)
                throw new InvalidOperationException(nameof(updateEvent));

            return updateEvent;
        }
    }
}
