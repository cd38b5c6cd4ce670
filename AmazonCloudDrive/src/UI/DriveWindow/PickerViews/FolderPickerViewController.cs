/*
 * Shows a cloud folder picker: a table of PathNode rows from a NodeBranch, a refresh button in the
 * header, and a new-folder button plus an optional non-media filter checkbox in the footer. The
 * constructor starts LoadAsync on a background task. LoadAsync asks the view model for the root
 * branch or for the branch of a given node id, stores it in _data and
 * ViewModel.SelectedNodeBranch, then reloads and selects on the main thread. The table callbacks
 * only read _data, and selecting a row, refreshing or creating a folder each start another
 * LoadAsync. Subscriptions made in WireEvents live as long as Scope, and the info popover is
 * shared between the mouse handlers and the close callback under _popoverLock.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Utilities;
using Foundation;
using ReactiveUI;
using HealthMetrics = Amazon.CloudDrive.HealthMetrics;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews
{
    /// <summary>
    /// Acts as the table's data source and delegate and as the popover delegate, so the
    /// Export-attributed methods below are the ones AppKit calls.
    /// </summary>
    public class FolderPickerViewController : BasePickerViewController<CloudDrivePickerViewModel>, INSTableViewDelegate, INSTableViewDataSource, INSPopoverDelegate
    {
        /// <summary>
        /// Reuse identifier for row views only; cells are looked up under their own identifier in
        /// GetViewForItem.
        /// </summary>
        private const string RowViewIdentifier = "FoldersRowView";
        private const float RowHeight = 50;

        private CapsuleButton _refreshFoldersButton;
        private NSProgressIndicator _loadingIndicator;
        private NSScrollView _folderListContainer;
        private NSTableView _foldersTableView;
        private NSTableColumn _folderListColumn;
        private NSButton _createNewFolderButton;
        private DriveButton _nonMediaInfo;
        private NSPopover _nonMediaInfoPopover;
        private NSView _nonMediaContainer;
        /// <summary>
        /// Current branch shown by the table. It is written by LoadAsync, possibly off the main
        /// thread, and read by the table callbacks. It stays null until the first load finishes,
        /// and GetRowCount then reports 0 rows.
        /// </summary>
        private NodeBranch _data;
        /// <summary>
        /// Guards _nonMediaInfoPopover, which the mouse handlers create and close and WillClose
        /// disposes.
        /// </summary>
        private readonly object _popoverLock;
        private bool _canCreateNewFolders;
        /// <summary>
        /// Read by LoadAsync and by the ShowNonMediaFilterCheckbox subscription. The first
        /// LoadAsync starts in the constructor, so its checkbox refresh depends on the value at
        /// that moment.
        /// </summary>
        private bool _allowFilterNonMedia;

        public FolderPickerViewController([NotNull] CloudDrivePickerViewModel viewModel) : base(viewModel)
        {
            // Created before the load starts, so it exists before any handler can lock on it.
            _popoverLock = new object();
            App.AddHealthMetric(HealthMetrics.WindowOpened.CloudPicker);
            // Not awaited; LoadAsync catches and logs its own exceptions. The views may not exist
            // yet when it finishes, which the main-thread block checks.
            Task.Run(() => LoadAsync());
        }
        
        protected override void CreateHeaderView()
        {
            base.CreateHeaderView();

            // With the simplified upload UI the header is transparent, matching the clear table
            // and footer backgrounds.
            if (DriveWindowViewModel.EnableCXUploadSimplification)
            {
                HeaderViewContainer.SetBackgroundColor(NSColor.Clear);
            }
            
            _refreshFoldersButton = new CapsuleButtonSecondary() {
                Title = Strings.clouddrive_desktop_clouddrivepicker_refreshbutton,
                Identifier = "CloudDrivePicker_RefreshFolders_Button"
            };
            
            HeaderViewContainer.AddSubview(_refreshFoldersButton);
            
            // The refresh button sits vertically centered, 25 pt in from the header's trailing
            // edge.
            View.AddConstraints(new NSLayoutConstraint[]
            {
                _refreshFoldersButton.CenteredVertically(HeaderViewContainer),
                _refreshFoldersButton.SameTrailingAs(HeaderViewContainer).Plus(-25),
            });
        }
        
        /// <summary>
        /// Places the scrolling table between the header and footer, with a spinner centered over
        /// it for the Refreshing state.
        /// </summary>
        protected override void AddContentView()
        {
            _loadingIndicator = new NSProgressIndicator {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning
            };

            _foldersTableView = new NSTableView {
                Identifier = nameof(_foldersTableView),
                ColumnAutoresizingStyle = NSTableViewColumnAutoresizingStyle.Sequential,
                HeaderView = null,
                RowHeight = RowHeight,
                BackgroundColor = DriveWindowViewModel.EnableCXUploadSimplification ? 
                    NSColor.Clear :
                    UIExtensions.BackgroundColor
            };
            
            _folderListColumn = new NSTableColumn {
                Editable = false,
                ResizingMask = NSTableColumnResizing.Autoresizing
            };
            
            _foldersTableView.AddColumn(_folderListColumn);
            
            // Weak references back to this controller, so the table calls GetRowCount,
            // GetViewForItem and the other exported methods.
            _foldersTableView.WeakDataSource = this;
            _foldersTableView.WeakDelegate = this;

            _folderListContainer = new NSScrollView {
                TranslatesAutoresizingMaskIntoConstraints = false,
                ScrollerStyle = NSScrollerStyle.Legacy,
                AutohidesScrollers = true,
                HasHorizontalScroller = true,
                HasVerticalScroller = true,
                Identifier = "CloudDrivePicker_FolderView_ListContainer",
                DocumentView = _foldersTableView,
                WantsLayer = true,
                Layer = { ZPosition = 1500 }
            };
            
            View.AddSubview(_folderListContainer);
            View.AddSubview(_loadingIndicator);

            View.AddConstraints(new NSLayoutConstraint[]
            {
                _folderListContainer.Below(HeaderViewContainer),
                _folderListContainer.SameLeadingAs(View).Plus(DriveWindowViewModel.EnableCXUploadSimplification ? 1 : 0),
                _folderListContainer.SameTrailingAs(View).Plus(DriveWindowViewModel.EnableCXUploadSimplification ? -1 : 0),
                _folderListContainer.Above(FooterViewContainer),
                
                _loadingIndicator.CenteredHorizontally(_folderListContainer),
                _loadingIndicator.CenteredVertically(_folderListContainer),
            });
        }

        protected override void CreateFooterView()
        {
            base.CreateFooterView();

            if (DriveWindowViewModel.EnableCXUploadSimplification)
            {
                FooterViewContainer.SetBackgroundColor(NSColor.Clear);
            }

            _createNewFolderButton = DriveButton.SecondaryButton(Strings.clouddrive_desktop_clouddrivepicker_newfolderbutton);
            _createNewFolderButton.Identifier = "CloudDrivePicker_CreateNewFolder_Button";
            // Uses the value stored so far; later changes are applied by the CanCreateNewFolders
            // setter.
            _createNewFolderButton.Hidden = !CanCreateNewFolders;
            var onlyMediaCheckbox = CreateOnlyMediaCheckboxView();
            
            FooterViewContainer.AddSubview(_createNewFolderButton);
            FooterViewContainer.AddSubview(onlyMediaCheckbox);
            
            // Both the new-folder button and the checkbox group are pinned 25 pt from the footer's
            // leading edge and centered vertically.
            FooterViewContainer.AddConstraints(new NSLayoutConstraint[]
            {
                _createNewFolderButton.CenteredVertically(FooterViewContainer),
                _createNewFolderButton.SameLeadingAs(FooterViewContainer).Plus(25),
                
                onlyMediaCheckbox.SameLeadingAs(FooterViewContainer).Plus(25),
                onlyMediaCheckbox.CenteredVertically(FooterViewContainer),
            });
        }

        /// <summary>
        /// Builds the horizontal group of checkbox, label and info button. It starts hidden and is
        /// shown only when filtering is allowed and the view model asks for it.
        /// </summary>
        private NSView CreateOnlyMediaCheckboxView()
        {
            var container = new NSStackView()
            {
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Spacing = 4,
                Alignment = NSLayoutAttribute.CenterY
            };
            var activeCheckmark = Images.Assets[ImageType.CheckmarkActive];
            var inactiveCheckmark = Images.Assets[ImageType.CheckmarkUnchecked];
            
            // The action is left empty because state changes are handled by the AsObservable
            // subscription below.
            var checkbox = NSButton.CreateCheckbox("", () => { });
            // The custom images replace the standard box; AlternateImage is drawn in the On state.
            checkbox.Image = inactiveCheckmark;
            checkbox.AlternateImage = activeCheckmark;
            checkbox.TranslatesAutoresizingMaskIntoConstraints = false;
            checkbox.Identifier = "FolderPickerView_OnlyNonMedia_Checkbox";
            
            // On each click the checkbox state is copied to ViewModel.OnlyNonMedia and an on or
            // off metric is recorded to match.
            checkbox.AsObservable().Subscribe(unit => {
                ViewModel.OnlyNonMedia = checkbox.State == NSCellStateValue.On;
                if (ViewModel.OnlyNonMedia)
                {
                    ViewModel.RecordCheckboxToggleOnMetrics();
                }
                else
                {
                    ViewModel.RecordCheckboxToggleOffMetrics();
                }
            });
            
            var label = UIExtensions.NewTitle(Strings.clouddrive_desktop_clouddrivepicker_onlynonmedia, null, 24);
            label.Font = NSFont.SystemFontOfSize(14);
            // Clicking the label clicks the checkbox, so it toggles the state and runs the same
            // subscription.
            label.AddGestureRecognizer(new NSClickGestureRecognizer(() =>
            {
                checkbox.PerformClick(label);
            }));
            label.Identifier = "FolderPickerView_NonMediaFilter_Text";

            var infoImage = Images.Assets[ImageType.HelpBlack];
            _nonMediaInfo = DriveButton.ImageButton(infoImage, new CGSize(24, 24));
            _nonMediaInfo.Identifier = "FolderPickerView_NonMediaFilterInfo_Button";
            
            container.SetViews(new NSView[] { checkbox, label, _nonMediaInfo }, NSStackViewGravity.Center);
            _nonMediaContainer = container;
            _nonMediaContainer.Hidden = true;
            return container;
        }
        
        /// <summary>
        /// Whether the user is allowed to create new folders inside this view.
        /// Different usages of the CloudDrivePicker have different rules for folder management.
        /// </summary>
        public bool CanCreateNewFolders
        {
            private get
            {
                return _canCreateNewFolders;
            }
            
            set
            {
                // The button is null if this is set before CreateFooterView runs; the stored value
                // is then applied when the button is made.
                if (_createNewFolderButton != null)
                {
                    _createNewFolderButton.Hidden = !value;
                }

                _canCreateNewFolders = value;
                View.NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Whether the user is allowed to choose a filter to display only nonmedia folders
        /// </summary>
        public bool AllowFilterNonMedia
        {
            // Write-only, so outside code can configure the filter but not read it back.
            set
            {
                _allowFilterNonMedia = value;
            }
        }

        protected override void WireEvents()
        {
            base.WireEvents();

            // Observed on the main thread because CreateNewFolder builds and shows a window.
            _createNewFolderButton?.AsObservable()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(CreateNewFolder)
                .WithScope(Scope);

            _refreshFoldersButton.AsObservable().Subscribe(_ =>
            {
                App.AddHealthMetric(HealthMetrics.CloudPicker.UserRefresh);
                // Reloads the current selection's branch. With no selected id, LoadAsync takes the
                // root path, which also calls ViewModel.Refresh.
                LoadAsync(ViewModel.SelectedNodeId);
            }).WithScope(Scope);
            
            // While the view model is refreshing, the primary button is disabled and the spinner
            // runs. Both are restored when refreshing ends.
            ViewModel.ObservableForPropertyValue(x => x.Refreshing)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isRefreshing =>
                {
                    if (isRefreshing)
                    {
                        PrimaryActionButton.Enabled = false;
                        _loadingIndicator.StartAnimation(this);
                    }
                    else
                    {
                        PrimaryActionButton.Enabled = true;
                        _loadingIndicator.StopAnimation(this);
                    }
                }).WithScope(Scope);
            
            ViewModel.ObservableForPropertyValue(x => x.ShowNonMediaFilterCheckbox)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(ShowNonMediaFilterCheckbox =>
                {
                    // The checkbox shows only when this picker allows the filter and the view
                    // model reports it should be shown; a seen metric is recorded each time it is
                    // shown.
                    var shouldShow = _allowFilterNonMedia && ShowNonMediaFilterCheckbox;
                    _nonMediaContainer.Hidden = !shouldShow;
                    if (shouldShow)
                    {
                        ViewModel.RecordCheckboxSeenMetrics();
                    }
                }).WithScope(Scope);
            
            // Creates a popover only when none exists, so repeated enter events while one is open
            // do nothing.
            _nonMediaInfo.MouseEnter += (sender, @event) => {
                lock (_popoverLock)
                {
                    if(_nonMediaInfoPopover != null) {
                        return;
                    }

                    _nonMediaInfoPopover = new NSPopover {
                        Delegate = this,
                        ContentViewController = new NonMediaInfoViewController(),
                        Behavior = NSPopoverBehavior.Transient
                    };
                    _nonMediaInfoPopover.Appearance = NSAppearance.GetAppearance(NSAppearance.NameDarkAqua);
                    // Lays out the content first so the popover can size itself to the wrapped
                    // text before showing.
                    _nonMediaInfoPopover.ContentViewController.View.LayoutSubtreeIfNeeded();
                    _nonMediaInfoPopover.Show(CGRect.Empty, _nonMediaInfo, NSRectEdge.MaxYEdge);
                }
            };
            
            _nonMediaInfo.MouseExit += (sender, @event) => {
                lock (_popoverLock)
                {
                    // Only asks the popover to close; the reference is cleared in WillClose.
                    _nonMediaInfoPopover?.PerformClose(_nonMediaInfo);
                }
            };
        }
        
        /// <summary>
        /// Delegate callback for the popover closing. Disposing it and setting the field to null
        /// lets the next mouse enter build a fresh popover.
        /// </summary>
        [Export("popoverWillClose:")]
        [UsedImplicitly]
        private void WillClose(NSNotification notification)
        {
            lock (_popoverLock)
            {
                _nonMediaInfoPopover?.Dispose();
                _nonMediaInfoPopover = null;
            }
        }
        
        /// <summary>
        /// Opens a sheet for creating a folder under the selected node. It does nothing when no
        /// node is selected.
        /// </summary>
        private void CreateNewFolder(Unit _)
        {
            var selectedNodeId = ViewModel.SelectedNodeId;
            if (string.IsNullOrEmpty(selectedNodeId))
            {
                return;
            }
            
            var viewController = new CreateCloudFolderViewController(selectedNodeId);
            var window = new NSWindow
            {
                ContentView = viewController.View,
                StyleMask = NSWindowStyle.Closable | NSWindowStyle.Titled,
                PreventsApplicationTerminationWhenModal = false,
                Title = Strings.clouddrive_desktop_clouddrivepicker_newfolderdialog_title
            };
            window.SetFrame(new CGRect(0, 0, 540, 240), true);
            
            // With Scope gone, the sheet is not shown, because its creation subscription could not
            // be tied to this controller's lifetime.
            if(Scope == null || Scope.IsDisposed){
                return;
            }

            // After a folder is created, loads the branch for the new folder's id, so the table
            // shows it and selects it.
            viewController.FolderCreation.Subscribe(newFolderNodeId =>
            {
                LoadAsync(newFolderNodeId);
            }).WithScope(Scope);
            
            View.Window.BeginSheet(window, nint => {});
        }
        
        /// <summary>
        /// With no id, this refreshes the view model, optionally refreshes the checkbox visibility,
        /// loads the root branch and picks its first entry as the selection. With an id, it loads
        /// that node's branch. Any exception is logged and the UI update is skipped.
        /// </summary>
        protected async Task LoadAsync(string selectedNodeId = null)
        {
            try
            {
                if (string.IsNullOrEmpty(selectedNodeId))
                {
                    await ViewModel.Refresh();

                    if (_allowFilterNonMedia)
                    {
                        await ViewModel.RefreshShowNonMediaFilterCheckbox();
                    }
                    
                    // ConfigureAwait(false) lets the rest continue off the main thread, which is
                    // why the table update is marshalled with InvokeOnMainThread.
                    _data = ViewModel.SelectedNodeBranch = await ViewModel.GetRootBranch().ConfigureAwait(false);
                    selectedNodeId = _data[0].Node.NodeId;
                }
                else
                {
                    _data = ViewModel.SelectedNodeBranch = await ViewModel.GetNodeBranch(selectedNodeId).ConfigureAwait(false);
                }

                InvokeOnMainThread(() =>
                {
                    // Dispose sets this field to null, so a load that finishes after disposal or
                    // before the view is built leaves the UI alone.
                    if (_folderListColumn is null)
                    {
                        return;
                    }

                    _foldersTableView.ReloadData();
                    _folderListContainer.NeedsUpdateConstraints = true;
                    // A programmatic SelectRow does not ask tableView:shouldSelectRow:, so this
                    // selection does not start another load.
                    ViewModel.SelectedNodeId = selectedNodeId;
                    _foldersTableView.SelectRow(_data.IndexOf(selectedNodeId), false);
                });
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, "Failed to load data for cloud folder picker and update the UI");
            }
        }

        [Export("numberOfRowsInTableView:")]
        public nint GetRowCount(NSTableView tableView)
        {
            return _data?.TotalItems ?? 0;
        }

        /// <summary>
        /// Returns the whole branch for every row. The rows are view-based and filled in
        /// GetViewForItem, and while _data is null the row count is 0.
        /// </summary>
        [Export("tableView:objectValueForTableColumn:row:")]
        public NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            return _data ?? throw new InvalidOperationException();
        }
        
        /// <summary>
        /// Both icons resolve the same themed name, so selected and unselected rows get the same
        /// image. Being static, each is resolved once for the class.
        /// </summary>
        private static readonly NSImage FolderNotSelectedIcon = NSImage.ImageNamed(UIExtensions.StringTokenFromTheme("folder-light", "folder-dark"));
        private static readonly NSImage FolderSelectedIcon = NSImage.ImageNamed(UIExtensions.StringTokenFromTheme("folder-light", "folder-dark"));

        /// <summary>
        /// Create (or reuse) a cell with custom drawing code when the tableview is requesting one
        /// </summary>
        /// <param name="tableView">Table view</param>
        /// <param name="tableColumn">Table column</param>
        /// <param name="row">Index of the row</param>
        /// <exception cref="ArgumentNullException">When tableView is null</exception>
        [CanBeNull, Export("tableView:viewForTableColumn:row:")]
        public NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            var intRow = (int)row;
            
            PathNode pathNode;
            // The table can still ask for a row from its previous count after _data is replaced by
            // a shorter branch and before ReloadData runs. Such a row gets no view.
            try
            {
                pathNode = _data[intRow];
            }
            catch (Exception ex) when (ex is ArgumentOutOfRangeException || ex is IndexOutOfRangeException)
            {
                return null;
            }
            
            var cell = tableView.MakeView("folderListRow", this) as FolderListTableCell ?? new FolderListTableCell();

            // The root gets the localized root name and a node with a null name gets a
            // placeholder. Any other node shows pathNode.Name.
            if(pathNode.Node.IsRoot)
            {
                cell.FolderName = Strings.clouddrive_desktop_clouddrivepicker_rootfoldername;
            }
            else if(pathNode.Node.Name == null)
            {
                cell.FolderName = Strings.clouddrive_desktop_clouddrivepicker_nonamefolder;
            }
            else
            {
                cell.FolderName = pathNode.Name;
            }

            cell.IconImage = tableView.SelectedRow == row
                    ? FolderSelectedIcon
                    : FolderNotSelectedIcon;
            // Depth is handed to the cell with the node.
            cell.Depth = pathNode.Depth;
            cell.PathNode = pathNode;
            return cell;
        }

        /// <summary>
        /// A user selection records the node id and loads that node's branch in the background. The
        /// selection is always allowed.
        /// </summary>
        [Export("tableView:shouldSelectRow:")]
        public bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            ViewModel.SelectedNodeId = _data[(int)row].Node.NodeId;
            Task.Run(() => LoadAsync(ViewModel.SelectedNodeId));
            return true;
        }

        [Export("tableView:rowViewForRow:")]
        public NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
        {
            // Reuses a row view registered under RowViewIdentifier. A new one is tagged with that
            // identifier so later calls can reuse it.
            var view = (FolderListTableRowView)tableView.MakeView(RowViewIdentifier, this);
            if (view is null)
            {
                view = new FolderListTableRowView();
                view.Identifier = RowViewIdentifier;
            }
            
            // Clears any state left from the view's previous row.
            view.Reset();
            return view;
        }

        /// <summary>
        /// Views are disposed only on an explicit Dispose, but the fields are set to null either
        /// way. A pending LoadAsync then sees a null _folderListColumn and skips its UI update.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _refreshFoldersButton?.Dispose();
                _loadingIndicator?.Dispose();
                _folderListContainer?.Dispose();
                _foldersTableView?.Dispose();
                _folderListColumn?.Dispose();
            }

            _refreshFoldersButton = null;
            _loadingIndicator = null;
            _folderListContainer = null;
            _foldersTableView = null;
            _folderListColumn = null;
            
            base.Dispose(disposing);
        }
    }
}
