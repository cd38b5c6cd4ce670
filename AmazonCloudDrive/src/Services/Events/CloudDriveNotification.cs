using System;
using System.Reactive.Subjects;

namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Base of the toast notifications handed to the toast service: the texts to show, and the
    /// streams that tell the publisher when the customer clicked the action button or dismissed it.
    /// </summary>
    public abstract class CloudDriveNotification : IToastNotification
    {
        private readonly Subject<IToastNotification> _onDismissed = new Subject<IToastNotification>();
        private readonly Subject<IToastNotification> _onActionClicked = new Subject<IToastNotification>();

        public ToastNotificationPriority Priority { get; set; } = ToastNotificationPriority.Medium;

        public string Title { get; set; }

        public string Message { get; set; }

        public string ActionButtonText { get; set; }

        public bool IsPersistent { get; set; }

        public string DedupeId { get; set; }

        public IObservable<IToastNotification> OnDismissed => _onDismissed;

        public IObservable<IToastNotification> OnActionClicked => _onActionClicked;

        public void Dismiss()
        {
            _onDismissed.OnNext(this);
        }

        public void Action()
        {
            _onActionClicked.OnNext(this);
        }

        public void Dispose()
        {
            _onDismissed.OnCompleted();
            _onActionClicked.OnCompleted();
            _onDismissed.Dispose();
            _onActionClicked.Dispose();
        }
    }
}
