/*
 * Toast notification contract with priority, texts, persistence and a dedupe id. Dismiss and
 * Action are the two user responses, and the OnDismissed and OnActionClicked streams emit
 * notifications to observers.
 */
using System;

namespace Amazon.CloudDrive.Services.Events;

public enum ToastNotificationPriority
{
    Medium,
    High
}

public interface IToastNotification : IDisposable
{
    /// <summary>
    /// Medium: Standard, every-day notifications
    /// High: Critical notifications
    /// </summary>
    ToastNotificationPriority Priority { get; }
    string Title { get; }
    string Message { get; }
    string ActionButtonText { get; }
    bool IsPersistent { get; }

    void Dismiss();
    void Action();

    IObservable<IToastNotification> OnDismissed { get; }
    IObservable<IToastNotification> OnActionClicked { get; }

    string DedupeId { get; }
}
