/*
 * Builds the status popup's data: a list of notifications kept sorted by notification type, plus
 * the backup, download and sync row view models that the caller passes in. The list starts from
 * the notification center's current notifications, minus story and this-day ones. It then follows
 * the center's published and elapsed streams. The list is registered with the binding operations
 * under a private lock, and the add and remove handlers take that same lock. Disposing releases
 * the three row view models and the stream subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Story;
using Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Intents;
using Autofac;
using NullGuard;

namespace Amazon.CloudDrive.UI.StatusPopup;

public class StatusPopupViewModel : ReactiveLiteObject
{
    /// <summary>
    /// A single lock object is shared by the binding registration and by the push and remove
    /// handlers, which take it around each write to Notifications.
    /// </summary>
    private readonly object _notificationLock;

    public StatusPopupViewModel(
        [AllowNull] IPopupNotificationCenter notificationCenter,
        [AllowNull] IBindingOperations bindingOperations,
        [AllowNull] IAccountInfo accountInfo,
        [AllowNull] IAppStatus appStatus,
        [AllowNull] IEnvironment environment,
        [AllowNull] BackupStateRowViewModel backupStateRowViewModel,
        [AllowNull] DownloadStateRowViewModel downloadStateRowViewModel,
        [AllowNull] SyncStateRowViewModel syncStateRowViewModel)
    {
        if (notificationCenter == null) throw new ArgumentNullException(nameof(notificationCenter));
        if (bindingOperations == null) throw new ArgumentNullException(nameof(bindingOperations));
        if (accountInfo == null) throw new ArgumentNullException(nameof(accountInfo));
        if (appStatus == null) throw new ArgumentNullException(nameof(appStatus));
        if (environment == null) throw new ArgumentNullException(nameof(environment));
        if (backupStateRowViewModel == null) throw new ArgumentNullException(nameof(backupStateRowViewModel));
        if (downloadStateRowViewModel == null) throw new ArgumentNullException(nameof(downloadStateRowViewModel));
        if (syncStateRowViewModel == null) throw new ArgumentNullException(nameof(syncStateRowViewModel));

        _notificationLock = new object();

        AccountInfo = accountInfo;
        AppStatus = appStatus;
        Environment = environment;

        BackupStateRowViewModel = backupStateRowViewModel;
        DownloadStateRowViewModel = downloadStateRowViewModel;
        SyncStateRowViewModel = syncStateRowViewModel;

        // Notifications are ordered only by INotification.Type. When n1.Type.CompareTo(n2.Type) is
        // below zero, n1 is placed first, so a lower type value sorts ahead whatever the arrival
        // order.
        Notifications = new SortedObservableCollection<INotification>(Comparer<INotification>.Create((n1, n2) => n1.Type.CompareTo(n2.Type)));
        // This initial fill runs before the collection is registered with the binding operations
        // and before any subscription exists, so it takes no lock.
        foreach (var notification in notificationCenter.Notifications
                     .Where(n => n is not StoriesNotification &&
                                 n is not ThisDayNotification))
        {
            Notifications.Add(notification);
        }

        bindingOperations.EnableCollectionSynchronization(Notifications, _notificationLock);

        // Subscriptions are created last because their handlers write to Notifications, which must
        // already exist and be registered.
        _scope = WireObservables(notificationCenter);
    }

    public SortedObservableCollection<INotification> Notifications { get; }

    public BackupStateRowViewModel BackupStateRowViewModel { get; }
    public DownloadStateRowViewModel DownloadStateRowViewModel { get; }
    public SyncStateRowViewModel SyncStateRowViewModel { get; }
    public IAccountInfo AccountInfo { get; }
    public IAppStatus AppStatus { get; }
    public IEnvironment Environment { get; }

    #region Events

    private IDisposable WireObservables(IPopupNotificationCenter notificationCenter)
    {
        // Both subscriptions go into one CompositeDisposable, so a single Dispose ends them.
        var scope = new CompositeDisposable();

        // Notifications
        notificationCenter.NotificationPublished
            .Where(n => n is not StoriesNotification)
            .Subscribe(PushNotification)
            .WithScope(scope);
        notificationCenter.NotificationElapsed
            .Where(n => n is not StoriesNotification)
            .Subscribe(RemoveNotification)
            .WithScope(scope);
        return scope;
    }

    private void PushNotification(INotification notification)
    {
        // This is the same lock passed to EnableCollectionSynchronization, so the insert is
        // serialized with the binding layer's access to the collection.
        lock (_notificationLock)
        {
            Notifications.Add(notification);
        }
    }

    private void RemoveNotification(INotification notification)
    {
        lock (_notificationLock)
        {
            Notifications.Remove(notification);
        }
    }

    #endregion

    #region IDisposable

    /// <summary>
    /// Holds the CompositeDisposable returned by WireObservables; it is assigned once, in the
    /// constructor.
    /// </summary>
    private readonly IDisposable _scope;

    protected override void Dispose(bool disposing)
    {
        // The row view models are owned here and disposed along with this object. On the finalizer
        // path, where disposing is false, only the base disposal runs.
        if (disposing)
        {
            BackupStateRowViewModel.Dispose();
            DownloadStateRowViewModel.Dispose();
            SyncStateRowViewModel.Dispose();

            _scope.Dispose();
        }

        base.Dispose(disposing);
    }

    #endregion // IDisposable
}
