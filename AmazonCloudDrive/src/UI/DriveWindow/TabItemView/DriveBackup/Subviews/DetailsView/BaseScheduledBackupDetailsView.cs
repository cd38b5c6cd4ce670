using System;
using System.Reactive;
using System.Windows.Input;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using AppKit;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView
{
    /// <summary>
    /// The details pane of one scheduled backup, as ScheduledBackupDetailsViewController drives
    /// it: the files of the backup, its navigation, its buttons and its error banner.
    /// </summary>
    public abstract class BaseScheduledBackupDetailsView : NSView
    {
        [CanBeNull] public abstract IObservable<Unit> OnRetryFailedClicked { get; }

        [CanBeNull] public abstract IObservable<Unit> OnDrillDownButtonClicked { get; }

        [CanBeNull] public abstract IObservable<Unit> OnFlatListButtonClicked { get; }

        /// <summary>Null while no error banner is shown.</summary>
        [CanBeNull] public abstract IObservable<Unit> OnViewErrorsClicked { get; }

        public abstract void RefreshLoading(bool isLoading);

        public abstract void LoadSubviews([NotNull] ScheduledBackupItemsViewModel scheduledBackupItemsViewModel);

        public abstract void AddErrorBanner([NotNull] string errorMessage);

        public abstract void RemoveErrorBanner();

        public abstract void RefreshButtons(bool retryFailedEnabled);

        public abstract void RefreshDrillDownMode(BackupItemsDisplayMode newMode);

        public abstract void RefreshNavigation([CanBeNull] AutoSaveFolderNode selectedNode, [NotNull] ICommand navigationCommand);

        public abstract void RefreshTable([NotNull] ScheduledBackupItemsViewModel scheduledBackupItemsViewModel);
    }
}
