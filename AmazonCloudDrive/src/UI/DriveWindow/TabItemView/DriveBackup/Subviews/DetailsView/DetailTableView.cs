using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView
{
    /// <summary>
    /// The files of a scheduled backup in the simplified details pane: name and status only.
    /// </summary>
    public class DetailTableView<TDisplayItem> : BackupsDetailTableView<TDisplayItem>
        where TDisplayItem : class, IDisplayItem
    {
        public DetailTableView([NotNull] ScheduledBackupItemsViewModel scheduledBackupItemsViewModel)
            : base(scheduledBackupItemsViewModel)
        {
        }

        protected override bool ShowsSizeColumn => false;
    }
}
