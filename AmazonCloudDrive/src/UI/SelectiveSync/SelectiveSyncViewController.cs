/*
 * Hosts the selective-sync panel: it puts localized text and styling on the nib outlets, installs
 * SelectiveSyncDataSource as the data source and itself as the outline view's delegate, and turns
 * button clicks into published intents. Each folder row gets a checkbox cell whose subscriptions
 * live in a per-cell CompositeDisposable, rebuilt whenever the cell is reused. Window-level
 * subscriptions live in _scope, which WireEvents creates and Dispose ends. The outline reloads
 * fully on the main thread when items are added to the root list or to a folder's children
 * (sampled every 250 ms) and whenever the view model's IsLoading flag changes.
 */
using System.Reactive.Linq;
using System;
using AppKit;
using Foundation;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Controls;
using System.Reactive.Disposables;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;
using ReactiveUI;
using System.Collections.Specialized;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.SelectiveSync
{
    /// <summary>
    /// Registered under this Objective-C name so the nib loaded through base("SelectiveSyncView",
    /// null) can connect its outlets to these properties.
    /// </summary>
    [Register("SelectiveSyncViewController")]
    public class SelectiveSyncViewController : NSViewController, INSOutlineViewDelegate
    {
        [Outlet]
        private NSButton CancelButton { get; set; }

        [Outlet]
        private DriveButton DeselectAllButton { get; set; }

        [Outlet]
        private NSTextField Header { get; set; }

        [Outlet]
        private NSOutlineView OutlineView { get; set; }

        [Outlet]
        private DriveButton SelectAllButton { get; set; }

        [Outlet]
        private NSTextField SelectiveSyncInfo { get; set; }

        [Outlet]
        private NSProgressIndicator Spinner { get; set; }

        [Outlet]
        private NSButton UpdateButton { get; set; }

        /// <summary>
        /// Identifier of the nib's row view; GetView casts the MakeView result to
        /// SelectiveSyncTableCellView, so the view with this identifier must be of that type.
        /// </summary>
        private const string CellIdentifier = "FolderCell";

        private SelectiveSyncWindowViewModel _viewModel;
        /// <summary>
        /// Owns the window-level subscriptions; it is assigned only when WireEvents runs from
        /// LoadView.
        /// </summary>
        private CompositeDisposable _scope;

        public SelectiveSyncViewController(SelectiveSyncWindowViewModel viewModel) : base("SelectiveSyncView", null)
        {
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        }

        public SelectiveSyncViewController(NSCoder coder, SelectiveSyncWindowViewModel viewModel) : base(coder)
        {
            if (coder == null)
            {
                throw new ArgumentNullException(nameof(coder));
            }

            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        }

        [Export("outlineView:viewForTableColumn:item:")]
        public NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            if (outlineView == null)
            {
                throw new ArgumentNullException(nameof(outlineView));
            }

            if (tableColumn == null)
            {
                throw new ArgumentNullException(nameof(tableColumn));
            }

            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // MakeView can return a recycled cell that is still bound to another folder, so its
            // old subscriptions are disposed first. Without this, a reused checkbox would keep
            // writing into the earlier folder's IsChecked.
            SelectiveSyncTableCellView tableCellView = outlineView.MakeView(CellIdentifier, this) as SelectiveSyncTableCellView;

            tableCellView.Scope?.Dispose();
            tableCellView.Scope = new CompositeDisposable();

            var folder = (FolderTreeItem)item;
            tableCellView.Label.StringValue = folder.Name ?? Strings.clouddrive_desktop_clouddrivepicker_nonamefolder;

            // Mixed state is allowed so that a folder whose IsChecked is null shows the mixed
            // mark, because GetCheckState maps null to Mixed.
            tableCellView.CheckBox.AllowsMixedState = true;
            tableCellView.CheckBox.State = GetCheckState(folder);

            // Sample forwards at most the latest Add per 250 ms period. For example, 40 children
            // added within one period cause one reload instead of 40.
            Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    h => folder.Children.CollectionChanged += h,
                    h => folder.Children.CollectionChanged -= h)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Where(e => e.EventArgs.Action == NotifyCollectionChangedAction.Add)
                .Sample(TimeSpan.FromMilliseconds(250))
                .Subscribe(e => OnCollectionChanged(e.Sender, e.EventArgs))
                .WithScope(tableCellView.Scope);

            // Keeps the checkbox in step with IsChecked changes made outside this cell.
            folder.ObservableForProperty(x => x.IsChecked)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(e => tableCellView.CheckBox.State = GetCheckState(folder))
                .WithScope(tableCellView.Scope);

            // If a click leaves the box Mixed, it is forced to On. User clicks therefore only
            // store true or false, because GetSyncState returns null only for Mixed.
            tableCellView.CheckBox.AsObservable().Subscribe(_ =>
            {
                if (tableCellView.CheckBox.State == NSCellStateValue.Mixed)
                {
                    tableCellView.CheckBox.State = NSCellStateValue.On;
                }

                folder.IsChecked = GetSyncState(tableCellView.CheckBox.State);
            }).WithScope(tableCellView.Scope);

            return tableCellView;
        }

        /// <summary>
        /// Records the expansion on the folder before allowing it; expansion is never refused.
        /// </summary>
        [Export("outlineView:shouldExpandItem:")]
        public bool ShouldExpandItem(NSOutlineView outlineView, NSObject item)
        {
            if (outlineView == null)
            {
                throw new ArgumentNullException(nameof(outlineView));
            }

            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            ((FolderTreeItem)item).IsExpanded = true;

            return true;
        }

        /// <summary>
        /// Ending _scope stops the window-level subscriptions from reloading OutlineView or
        /// touching the spinner after teardown.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _scope.Dispose();
        }

        /// <summary>
        /// Outlets are connected only by base.LoadView, so every assignment below must follow it,
        /// and the data source and delegate are set once the outline view exists.
        /// </summary>
        public override void LoadView()
        {
            base.LoadView();

            Header.StringValue = Strings.clouddrive_desktop_selectivesyncwindow_header;
            SelectiveSyncInfo.StringValue = Strings.clouddrive_desktop_selectivesyncwindow_info;
            CancelButton.Title = Strings.clouddrive_desktop_cancel;
            UpdateButton.Title = Strings.clouddrive_desktop_selectivesyncwindow_sync;
            SelectAllButton.Title = Strings.clouddrive_desktop_selectivesyncwindow_selectall;
            SelectAllButton.Alignment = NSTextAlignment.Center;
            SelectAllButton.Bordered = false;
            SelectAllButton.Cursor = NSCursor.PointingHandCursor;
            SelectAllButton.Font = NSFont.FromFontName("Helvetica", 11);
            SelectAllButton.TranslatesAutoresizingMaskIntoConstraints = false;
            DeselectAllButton.Title = Strings.clouddrive_desktop_selectivesyncwindow_selectnone;
            DeselectAllButton.Alignment = NSTextAlignment.Center;
            DeselectAllButton.Bordered = false;
            DeselectAllButton.Cursor = NSCursor.PointingHandCursor;
            DeselectAllButton.Font = NSFont.FromFontName("Helvetica", 11);
            DeselectAllButton.TranslatesAutoresizingMaskIntoConstraints = false;

            WireEvents();

            OutlineView.DataSource = new SelectiveSyncDataSource(_viewModel);
            OutlineView.Delegate = this;
        }

        private void WireEvents()
        {
            // Cancel and Update publish the same CloseSelectiveSyncWindowIntent, so this
            // controller treats the two buttons identically.
            _scope = new CompositeDisposable();

            CancelButton.AsObservable()
                .PublishIntent<CloseSelectiveSyncWindowIntent>()
                .WithScope(_scope);

            UpdateButton.AsObservable()
                .PublishIntent<CloseSelectiveSyncWindowIntent>()
                .WithScope(_scope);

            // Root-level additions get the same sampled full reload that GetView sets up for each
            // folder's children.
            Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    h => _viewModel.SyncFolders.CollectionChanged += h,
                    h => _viewModel.SyncFolders.CollectionChanged -= h)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Where(e => e.EventArgs.Action == NotifyCollectionChangedAction.Add)
                .Sample(TimeSpan.FromMilliseconds(250))
                .Subscribe(e => OnCollectionChanged(e.Sender, e.EventArgs))
                .WithScope(_scope);

            // Each IsLoading change toggles the spinner, reloads the outline so the rows match the
            // current load, and enables Update only while loading is false.
            _viewModel.ObservableForPropertyValue(vm => vm.IsLoading)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(loading =>
                {
                    if (loading)
                    {
                        Spinner.StartAnimation(this);
                    }
                    else
                    {
                        Spinner.StopAnimation(this);
                    }

                    OutlineView.ReloadData();
                    UpdateButton.Enabled = !loading;
                })
                .WithScope(_scope);

            // Select all and deselect all differ only in the true or false flag of the toggle
            // intent; the factory builds a new intent for each click.
            SelectAllButton.AsObservable()
                .PublishIntent(() => new SelectiveSyncWindowToggleFolderStateIntent(true))
                .WithScope(_scope);

            DeselectAllButton.AsObservable()
                .PublishIntent(() => new SelectiveSyncWindowToggleFolderStateIntent(false))
                .WithScope(_scope);
        }

        /// <summary>
        /// The sender and arguments are ignored, so any sampled addition rebuilds the whole visible
        /// tree.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OutlineView.ReloadData();
        }

        /// <summary>
        /// Maps the nullable flag as true → On, false → Off, null → Mixed; GetSyncState is the
        /// inverse mapping.
        /// </summary>
        private NSCellStateValue GetCheckState(FolderTreeItem folderItem)
        {
            if (folderItem.IsChecked == true)
            {
                return NSCellStateValue.On;
            }
            else if (folderItem.IsChecked == false)
            {
                return NSCellStateValue.Off;
            }
            return NSCellStateValue.Mixed;
        }

        private bool? GetSyncState(NSCellStateValue state)
        {
            if (state == NSCellStateValue.On)
            {
                return true;
            }
            else if (state == NSCellStateValue.Off)
            {
                return false;
            }

            return null;
        }

        /// <summary>
        /// Disposes each connected outlet and clears its property. The null checks make a call
        /// harmless when nothing is connected.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (CancelButton != null)
            {
                CancelButton.Dispose();
                CancelButton = null;
            }

            if (SelectiveSyncInfo != null)
            {
                SelectiveSyncInfo.Dispose();
                SelectiveSyncInfo = null;
            }

            if (Header != null)
            {
                Header.Dispose();
                Header = null;
            }

            if (OutlineView != null)
            {
                OutlineView.Dispose();
                OutlineView = null;
            }

            if (Spinner != null)
            {
                Spinner.Dispose();
                Spinner = null;
            }

            if (UpdateButton != null)
            {
                UpdateButton.Dispose();
                UpdateButton = null;
            }

            if (SelectAllButton != null)
            {
                SelectAllButton.Dispose();
                SelectAllButton = null;
            }

            if (DeselectAllButton != null)
            {
                DeselectAllButton.Dispose();
                DeselectAllButton = null;
            }
        }
    }
}
