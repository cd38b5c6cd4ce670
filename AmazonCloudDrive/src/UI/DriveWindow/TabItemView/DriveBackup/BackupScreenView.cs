/*
 * Lays out the backup tab's screen: an optional header on top and a split view below it. The quick
 * view of backups is added to the split view first. After it comes one interchangeable item: an
 * empty-state view, a details view or a blank view. Initialize must run before any Show method,
 * because those methods add to the split view that Initialize creates. The
 * EnableCXUploadSimplification flag changes the layout: the header is omitted, the split view is
 * pinned to the top with a clear background, and a scheduled-backup details controller is reused
 * across selections instead of being rebuilt.
 */
using System.Reactive;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView;
using Amazon.CloudDrive.UI.Utilities;
using Splat;
using ReactiveUI;
using System.Reactive.Linq;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup
{
    public class BackupScreenView : NSView
    {
        public BackupScreenView()
        {
            // The window view model is fetched from the Splat locator once, so every flag check in
            // this view reads that same instance.
            this._driveWindowViewModel = Locator.Current.GetService<DriveWindowViewModel>();

            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = "BackupScreenView";
        }

        public override void ViewWillDraw()
        {
            base.ViewWillDraw();
            // Records a health metric with value 1 for the Backup screen on each draw pass, not
            // once per time the screen is shown.
            App.AddHealthMetricWithPivot(HealthMetrics.CXSimplification.Screen, Screen.Backup, 1, level: LogEventLevel.Information);
        }

        public void Initialize(BackupScreenViewModel viewModel)
        {
            viewModel = viewModel.IfNull(nameof(viewModel));

            // The header exists only when the flag is off. In that case InitSplitView positions
            // the split view below _headerView, so the header must be added first.
            if (!this._driveWindowViewModel.EnableCXUploadSimplification)
            {
                AddHeaderView(viewModel);
            }
            InitSplitView(viewModel);
        }

        public BackupsQuickViewController BackupsQuickViewController => this._backupsQuickViewController;

        private void AddHeaderView(BackupScreenViewModel viewModel)
        {
            this._headerViewController = new BackupHeaderViewController(viewModel);
            this._headerView = this._headerViewController.View;
            AddSubview(this._headerView);

            // The header is 65 points tall and pinned to the top, leading and trailing edges.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(this._headerView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 65),
                NSLayoutConstraint.Create(this._headerView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(this._headerView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(this._headerView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0)
            });
        }

        private void InitSplitView(BackupScreenViewModel viewModel)
        {
            this._backupSplitView = new PhotosSplitView();
            if (this._driveWindowViewModel.EnableCXUploadSimplification)
            {
                this._backupSplitView.SetBackgroundColor(NSColor.Clear);
            }
            AddSubview(this._backupSplitView);
            // The top constraint depends on the flag: it sits at this view's top when the flag is
            // on, or below the header when it is off. The other three edges are pinned to this
            // view.
            AddConstraints(new[] 
            {
                this._driveWindowViewModel.EnableCXUploadSimplification ? this._backupSplitView.SameTopAs(this) : this._backupSplitView.Below(this._headerView),
                NSLayoutConstraint.Create(this._backupSplitView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(this._backupSplitView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(this._backupSplitView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, 0)
            });

            this._backupsQuickViewController = new BackupsQuickViewController(viewModel);
            // The quick view is added before anything else. ShowBlankView then fills the second
            // slot so the screen is not empty before the first selection.
            this._backupSplitView.AddSubview(this._backupsQuickViewController.View);
            ShowBlankView();
        }

        /// <summary>
        /// For each interchangeable item, the view is detached, its subviews are cleared, and it is
        /// disposed and nulled. The null-conditionals make each step a no-op for items that are
        /// absent, so this can be called from any state.
        /// </summary>
        private void RemoveAllSubviews()
        {
            this._emptyStateViewController?.View?.RemoveFromSuperview();
            this._emptyStateViewController?.View?.RemoveAllSubviews();
            this._emptyStateViewController?.Dispose();
            this._emptyStateViewController = null;

            this._backupsDetailViewController?.View?.RemoveFromSuperview();
            this._backupsDetailViewController?.View?.RemoveAllSubviews();
            this._backupsDetailViewController?.Dispose();
            this._backupsDetailViewController = null;

            this._blankView?.RemoveFromSuperview();
            this._blankView?.Dispose();
            this._blankView = null;
        }

        public void ShowEmptyStateView(EmptyBackupStateViewModel emptyBackupStateViewModel)
        {
            emptyBackupStateViewModel = emptyBackupStateViewModel.IfNull(nameof(emptyBackupStateViewModel));

            // Clearing first leaves the empty-state view as the only item after the quick view.
            RemoveAllSubviews();
            
            this._emptyStateViewController = new EmptyStateViewController(emptyBackupStateViewModel);
            this._backupSplitView.AddSubview(this._emptyStateViewController.View);

            // NeedsDisplay schedules a redraw so the swapped content is drawn.
            NeedsDisplay = true;
        }

        public void ShowDetailsView(BackupItemsViewModel backupItemsViewModel)
        {
            backupItemsViewModel = backupItemsViewModel.IfNull(nameof(backupItemsViewModel));

            // With the flag on, this returns before RemoveAllSubviews runs, so an existing details
            // controller can survive the call.
            if (this._driveWindowViewModel.EnableCXUploadSimplification)
            {
                ShowDetailsViewSimplification(backupItemsViewModel);
                return;
            }

            RemoveAllSubviews();
            
            // SelectedItem is read without a null check. The controller in this document calls
            // this method only when SelectedItem is non-null.
            if (backupItemsViewModel.SelectedItem.IsScheduledBackup)
            {
                this._backupsDetailViewController = new ScheduledBackupDetailsViewController(backupItemsViewModel);
            }
            else
            {
                this._backupsDetailViewController = new OneTimeBackupDetailsViewController(backupItemsViewModel);
            }

            this._backupSplitView.AddSubview(this._backupsDetailViewController.View);

            NeedsDisplay = true;
        }

        /// <summary>
        /// Clears the empty-state and blank views but leaves the details controller in place, so it
        /// can be reused below.
        /// </summary>
        private void ShowDetailsViewSimplification(BackupItemsViewModel backupItemsViewModel)
        {
            this._emptyStateViewController?.View?.RemoveFromSuperview();
            this._emptyStateViewController?.View?.RemoveAllSubviews();
            this._emptyStateViewController?.Dispose();
            this._emptyStateViewController = null;

            this._blankView?.RemoveFromSuperview();
            this._blankView?.Dispose();
            this._blankView = null;

            // With no selection or a one-time backup, the second pane is replaced by a blank view
            // and the method returns.
            if (backupItemsViewModel.SelectedItem == null || !backupItemsViewModel.SelectedItem.IsScheduledBackup)
            {
                //SimpleScan: show no details in details section
                ShowBlankView();
                return;
            }

            // If the current controller is already a scheduled one, it is rewired to the new
            // selection instead of being rebuilt. Otherwise, when it is null or a one-time
            // controller, it is disposed and replaced. Example: selecting scheduled item A and
            // then scheduled item B reuses one controller. Selecting A, then a one-time item, then
            // B builds a new controller, because ShowBlankView disposed the first one.
            if (this._backupsDetailViewController is ScheduledBackupDetailsViewController scheduledBackupDetailsViewController)
            {
#pragma warning disable CXS1670
                scheduledBackupDetailsViewController?.WireEvents(backupItemsViewModel.ScheduledBackupItemsViewModel, backupItemsViewModel.SelectedItem);
#pragma warning restore CXS1670
            }
            else
            {
                this._backupsDetailViewController?.View?.RemoveFromSuperview();
                this._backupsDetailViewController?.View?.RemoveAllSubviews();
                this._backupsDetailViewController?.Dispose();
                this._backupsDetailViewController = null;

                this._backupsDetailViewController = new ScheduledBackupDetailsViewController(backupItemsViewModel);
                this._backupSplitView.AddSubview(this._backupsDetailViewController.View);
            }

            NeedsDisplay = true;
        }

        public void ShowBlankView()
        {
            // Clearing first keeps at most one item besides the quick view.
            RemoveAllSubviews();

            this._blankView = new NSView { TranslatesAutoresizingMaskIntoConstraints = false };
            // The blank view's background is clear when the flag is on, matching the transparent
            // split view; otherwise it uses the standard background colour.
            this._blankView.SetBackgroundColor(this._driveWindowViewModel.EnableCXUploadSimplification ? NSColor.Clear : UIExtensions.BackgroundColor);
            this._backupSplitView.AddSubview(this._blankView);

            NeedsDisplay = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._headerViewController?.Dispose();
                this._backupsQuickViewController?.Dispose();
                this._backupsDetailViewController?.Dispose();
                this._emptyStateViewController?.Dispose();
                this._backupSplitView?.Dispose();
            }

            // The references are cleared whether or not disposing is true.
            this._headerViewController = null;
            this._backupsQuickViewController = null;
            this._backupsDetailViewController = null;
            this._emptyStateViewController = null;
            this._backupSplitView = null;

            base.Dispose(disposing);
        }

        private PhotosSplitView _backupSplitView;
        private BackupHeaderViewController _headerViewController;
        private BackupsQuickViewController _backupsQuickViewController;
        /// <summary>
        /// Typed as NSViewController because it can hold either a scheduled or a one-time details
        /// controller.
        /// </summary>
        private NSViewController _backupsDetailViewController;
        private EmptyStateViewController _emptyStateViewController;
        private NSView _blankView;
        private readonly DriveWindowViewModel _driveWindowViewModel;
        private NSView _headerView;
    }
}
