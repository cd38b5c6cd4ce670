using System;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.UI.Commands;

namespace Amazon.CloudDrive.UI.StatusPopup
{
    /// <summary>
    /// Performs the action of a status popup notification: publishes the intent the notification
    /// (or a payload carrying its parameter) creates.
    /// </summary>
    public class ExecuteNotificationIntentCommand : CommandBase
    {
        private readonly IEventService _eventService;

        public ExecuteNotificationIntentCommand(IEventService eventService)
        {
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
        }

        public override void Execute(object parameter)
        {
            var (notification, intent) = parameter switch
            {
                NotificationPayload payload => (payload.Notification, payload.Generate()),
                INotification plain => (plain, plain.CreateIntent(null)),
                _ => throw new ArgumentException("A notification or notification payload is expected.", nameof(parameter))
            };

            App.AddBusinessMetric(BusinessMetrics.StatusPopupNotificationEnacted, 1, notification.Type.ToString());
            _eventService.Publish(intent);
        }
    }
}
