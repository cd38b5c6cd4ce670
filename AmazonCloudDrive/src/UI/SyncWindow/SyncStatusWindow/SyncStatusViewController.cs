/*
 * Builds and drives a sync status panel: a header row with a status icon, a one-line status text,
 * a filter label and a filter pop-up, sitting above a scrolling table of transfer items with a
 * spinner centred over it. The constructor creates the views, pins them with Auto Layout
 * constraints and then wires reactive subscriptions, in that order, because each step uses what
 * the one before it built. The pop-up and the view model's SelectedFilter are kept in step in both
 * directions. Changes in counts, in the state flags or in the transfer item collection re-render
 * the header icon and text on the main thread. Every subscription is held in one
 * CompositeDisposable, which is released when the controller is disposed.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using JetBrains.Annotations;
using AppKit;
using Foundation;
using CoreGraphics;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.DriveWindow.SyncTab;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.Sync;
using System.Reactive.Subjects;

namespace Amazon.CloudDrive.UI.SyncWindow.SyncStatusWindow
{
    /**
    * The view controller for the sync status window. 
    * Owns the view hierarchy of window, and binds events to Sync Status View Model
    */
    public class SyncStatusViewController : NSViewController
    {
        /** Fields */
        #region Fields

        private SyncStatusTabViewModel _viewModel;
        #region Views

        /// <summary>
        /// The one container that holds every other view; AddConstraints sizes it to fill View.
        /// </summary>
        private NSView _normalView;
        private NSScrollView _tableScrollView;
        /// <summary>
        /// Document view of _tableScrollView; it is hidden while the view model reports
        /// TransferItemsLoading.
        /// </summary>
        private SyncTransferItemsTableView _syncTransferItemsTableView;
        private NSImageView _statusIcon;
        private NSTextField _statusDetailLabel;
        private NSTextField _filterLabel;
        private NSPopUpButton _filterSelection;
        /// <summary>
        /// Spinner centred on the table; because IsDisplayedWhenStopped is false, stopping it also
        /// makes it invisible.
        /// </summary>
        private NSProgressIndicator _transferItemsLoadingIndicator;

        #endregion Views

        /// <summary>
        /// Holds each subscription made in WireEvents, so one Dispose call here tears them all
        /// down.
        /// </summary>
        private CompositeDisposable _subscriptions;

        #endregion Fields

        /** Constructors, Destructors, Finalizers */
        #region Constructors Destructors Finalizers

        public SyncStatusViewController([NotNull] SyncStatusTabViewModel viewModel)
        {
            // The check runs before any field is set, so a null view model fails here rather than
            // later in CreateAndAddViews, where SyncItemsViewModel is read.
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel), "[NullGuard] viewModel is null.");
            }

            _viewModel = viewModel;
            // Must exist before Initialize runs, because WireEvents adds every subscription to it.
            _subscriptions = new CompositeDisposable();
            // View must be assigned before Initialize, since CreateAndAddViews adds _normalView to
            // it and AddConstraints pins _normalView against it.
            View = new DriveTabItemView();
            Initialize();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Subscriptions are disposed first, so no further notification reaches the views
                // that are released below.
                _subscriptions?.Dispose();
                _syncTransferItemsTableView?.Dispose();
                _tableScrollView?.Dispose();
                _transferItemsLoadingIndicator?.Dispose();
                _statusIcon?.Dispose();
                _statusDetailLabel?.Dispose();
                _filterLabel?.Dispose();
                _filterSelection?.Dispose();
                _normalView?.Dispose();
                View?.Dispose();          
            }

            // Fields are cleared whether or not disposing is true; on a repeated call the
            // null-conditional calls above then skip these fields instead of disposing them again.
            _subscriptions = null;
            _syncTransferItemsTableView = null;
            _tableScrollView = null;
            _transferItemsLoadingIndicator = null;
            _statusIcon = null;
            _statusDetailLabel = null;
            _filterLabel = null;
            _filterSelection = null;
            _normalView = null;

            base.Dispose(disposing);
        }

        #endregion Constructors Destructors Finalizers

        /** Private Methods */
        #region Private Methods

        private void Initialize()
        {
            // Order matters: Auto Layout constraints can only be added once the views share a
            // superview, and WireEvents reads _filterSelection, _syncTransferItemsTableView and
            // the spinner, which must already exist.
            CreateAndAddViews();
            AddConstraints();
            WireEvents();
        }

        private void CreateAndAddViews()
        {
            _normalView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_normalView"
            };
            // Background colour comes from the shared UI palette, so the panel matches the other
            // tabs using UIExtensions.
            _normalView.SetBackgroundColor(UIExtensions.BackgroundColor);

            _tableScrollView = new NSScrollView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                HasHorizontalScroller = false,
                ScrollerStyle = NSScrollerStyle.Overlay,
                AutohidesScrollers = true,
                Identifier = "SyncView_Content_Table"
            };

            //disable drag and drop scrolling to issues with drag and drop
            _tableScrollView.UnregisterDraggedTypes();

            // The table gets the live TransferItems collection and the whole view model, so its
            // rows follow the same source whose CollectionChanged events WireEvents also listens
            // to.
            _syncTransferItemsTableView = new SyncTransferItemsTableView(_viewModel.SyncItemsViewModel.TransferItems, _viewModel);
            _tableScrollView.DocumentView = _syncTransferItemsTableView;
            _tableScrollView.HasVerticalScroller = true;
            _tableScrollView.HasHorizontalScroller = true;
            // With no horizontal elasticity the table does not bounce sideways when scrolled past
            // its edge.
            _tableScrollView.HorizontalScrollElasticity = NSScrollElasticity.None;
            _tableScrollView.BorderType = NSBorderType.NoBorder;

            // Indeterminate spinning style, because no progress fraction is available while items
            // load.
            _transferItemsLoadingIndicator = new NSProgressIndicator
            {
                Identifier = "SyncView_ProgessIndicator_Spinner",
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning,
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            _statusIcon = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                ImageScaling = NSImageScale.ProportionallyDown,
                Identifier = "SyncView_StatusIcon_Image"
            };

            // Bold 14-point label for the status sentence; its text is set only by
            // UpdateSyncStatusButtonAndLabel.
            _statusDetailLabel = new NSTextField()
            {
                Font = NSFont.BoldSystemFontOfSize(14),
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "SyncView_StatusDetail_Text",
                TextColor = UIExtensions.PrimaryTextColor
            };
            // Together with the next two lines this keeps the status on one line and truncates in
            // the middle, so both the start and the end of a long message stay visible when the
            // header is narrow.
            _statusDetailLabel.Cell.Wraps = false;
            _statusDetailLabel.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            _statusDetailLabel.Cell.UsesSingleLineMode = true;

            // Static caption placed to the left of the filter pop-up; its text never changes after
            // creation.
            _filterLabel = new NSTextField()
            {
                Font = NSFont.SystemFontOfSize(12),
                TextColor = UIExtensions.SecondaryTextColor,
                StringValue = Resources.Strings.clouddrive_desktop_statuswindow_showstatus,
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "SyncView_FilterStatus_Text"
            };

            _filterSelection = new NSPopUpButton()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "SyncView_FilterSelection_PopUpMenu"
            };
            var items = _viewModel.SyncItemsViewModel.AvailableFilters.Select(filter => filter.EnumToLocalizedName(SyncItemsViewModel.ViewModelAssociatedWith)).ToList();
            _filterSelection.AddItems(items.ToArray());
            // Shows the view model's current filter as soon as the pop-up is built, before any
            // subscription exists.
            _filterSelection.SelectItem(_viewModel.SyncItemsViewModel.SelectedFilter.EnumToLocalizedName(SyncItemsViewModel.ViewModelAssociatedWith));

            // Every subview is added before AddConstraints runs, because constraints between views
            // need a common ancestor.
            _normalView.AddSubview(_tableScrollView);
            _normalView.AddSubview(_transferItemsLoadingIndicator);
            _normalView.AddSubview(_statusIcon);
            _normalView.AddSubview(_statusDetailLabel);
            _normalView.AddSubview(_filterLabel);
            _normalView.AddSubview(_filterSelection);
            View.AddSubview(_normalView);
        }

        private void AddConstraints()
        {
            // Priority 249 sits just below the framework's default-low value of 250, so this is
            // the only optional constraint here. It yields to any conflicting constraint of
            // priority 250 or more, while all the others are required.
            var normalViewToSuperViewLeadingConstraint = NSLayoutConstraint.Create(_normalView,
                NSLayoutAttribute.Leading,
                NSLayoutRelation.Equal,
                View,
                NSLayoutAttribute.Leading,
                multiplier: 1,
                constant: 0);
            normalViewToSuperViewLeadingConstraint.Priority = 249;
            // Header layout: a 32×32 icon, 14 points from the top and 18 from the left; the status
            // label 10 points after it; the pop-up 18 points from the right, with its caption 10
            // points to its left; all three are centred on the icon's vertical midline. The status
            // label's trailing edge is only "less than or equal", so it can shrink and truncate
            // instead of overlapping the caption. The table starts 14 points below the icon, so
            // the header band is 14 + 32 + 14 = 60 points tall, and the table fills the rest.
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_normalView,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    View,
                    NSLayoutAttribute.Top,
                    multiplier: 1,
                    constant: 0),
                normalViewToSuperViewLeadingConstraint,
                NSLayoutConstraint.Create(_normalView,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    View,
                    NSLayoutAttribute.Width,
                    multiplier: 1,
                    constant: 0),
                NSLayoutConstraint.Create(_normalView,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    View,
                    NSLayoutAttribute.Height,
                    multiplier: 1,
                    constant: 0),

                NSLayoutConstraint.Create(_statusIcon,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    _normalView,
                    NSLayoutAttribute.Top,
                    multiplier: 1,
                    constant: 14),
                NSLayoutConstraint.Create(_statusIcon,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    _normalView,
                    NSLayoutAttribute.Leading,
                    multiplier: 1,
                    constant: 18),
                NSLayoutConstraint.Create(_statusIcon,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    view2: null,
                    attribute2: NSLayoutAttribute.NoAttribute,
                    multiplier: 1,
                    constant: 32),
                NSLayoutConstraint.Create(_statusIcon,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    view2: null,
                    attribute2: NSLayoutAttribute.NoAttribute,
                    multiplier: 1,
                    constant: 32),
                NSLayoutConstraint.Create(_statusDetailLabel,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    _statusIcon,
                    NSLayoutAttribute.Trailing,
                    multiplier: 1,
                    constant: 10),
                NSLayoutConstraint.Create(_statusDetailLabel,
                    NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    _statusIcon,
                    NSLayoutAttribute.CenterY,
                    multiplier: 1,
                    constant: 0),
                NSLayoutConstraint.Create(_statusDetailLabel,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.LessThanOrEqual,
                    _filterLabel,
                    NSLayoutAttribute.Leading,
                    multiplier: 1,
                    constant: -10),

                NSLayoutConstraint.Create(_filterSelection,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal,
                    _normalView,
                    NSLayoutAttribute.Trailing,
                    multiplier: 1,
                    constant: -18),
                NSLayoutConstraint.Create(_filterSelection,
                    NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    _statusIcon,
                    NSLayoutAttribute.CenterY,
                    multiplier: 1,
                    constant: 0),

                NSLayoutConstraint.Create(_filterLabel,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal,
                    _filterSelection,
                    NSLayoutAttribute.Leading,
                    multiplier: 1,
                    constant: -10),
                NSLayoutConstraint.Create(_filterLabel,
                    NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    _statusIcon,
                    NSLayoutAttribute.CenterY,
                    multiplier: 1,
                    constant: 0),

                NSLayoutConstraint.Create(_tableScrollView,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    _normalView,
                    NSLayoutAttribute.Leading,
                    multiplier: 1,
                    constant: 0),
                NSLayoutConstraint.Create(_tableScrollView,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal,
                    _normalView,
                    NSLayoutAttribute.Trailing,
                    multiplier: 1,
                    constant: 0),
                NSLayoutConstraint.Create(_tableScrollView,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    _statusIcon,
                    NSLayoutAttribute.Bottom,
                    multiplier: 1,
                    constant: 14),
                NSLayoutConstraint.Create(_tableScrollView,
                    NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal,
                    _normalView,
                    NSLayoutAttribute.Bottom,
                    multiplier: 1,
                    constant: 0),

                NSLayoutConstraint.Create(_transferItemsLoadingIndicator,
                    NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal,
                    _tableScrollView,
                    NSLayoutAttribute.CenterX,
                    multiplier: 1,
                    constant: 0),
                NSLayoutConstraint.Create(_transferItemsLoadingIndicator,
                    NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    _tableScrollView,
                    NSLayoutAttribute.CenterY,
                    multiplier: 1,
                    constant: 0)
            });
        }

        private void WireEvents()
        {
            // User-to-model direction: when the pop-up selection is emitted, its title is
            // converted back to an enum and written to SelectedFilter.
            _filterSelection.AsObservable().ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
            {
                _viewModel.SyncItemsViewModel.SelectedFilter = _filterSelection.TitleOfSelectedItem.LocalizedNameToEnum();
            }).WithScope(_subscriptions);

            // Model-to-user direction: a SelectedFilter change reselects the matching pop-up title
            // and refreshes the header, because the header content depends on the filter.
            _viewModel.ObservableForProperty(v => v.SyncItemsViewModel.SelectedFilter).ObserveOn(RxApp.MainThreadScheduler).Subscribe(s =>
            {
                _filterSelection.SelectItem(s.Value.EnumToLocalizedName(SyncItemsViewModel.ViewModelAssociatedWith));
                UpdateSyncStatusButtonAndLabel();
            }).WithScope(_subscriptions);

            // ObservableForPropertyValue yields the bool itself. While loading, the table is
            // hidden and the spinner animates; when loading ends, the table reappears and the
            // spinner stops and hides.
            _viewModel.ObservableForPropertyValue(p => p.SyncItemsViewModel.TransferItemsLoading).ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(loading =>
                {
                    if (loading)
                    {
                        _syncTransferItemsTableView.Hidden = true;
                        _transferItemsLoadingIndicator.StartAnimation(this);
                    }
                    else
                    {
                        _syncTransferItemsTableView.Hidden = false;
                        _transferItemsLoadingIndicator.StopAnimation(this);
                    }
                }).WithScope(_subscriptions);

            // FromEventPattern attaches the CollectionChanged handler when subscribed and detaches
            // it when the subscription is disposed, so this handler's lifetime follows
            // _subscriptions.
            var observableDictionaryChanged =
                Observable.FromEventPattern<System.Collections.Specialized.NotifyCollectionChangedEventHandler, System.Collections.Specialized.NotifyCollectionChangedEventArgs>(
                    arg => _viewModel.SyncItemsViewModel.TransferItems.CollectionChanged += arg,
                    arg => _viewModel.SyncItemsViewModel.TransferItems.CollectionChanged -= arg);

            // The nine sources have different element types, so each is reduced to Unit; only the
            // fact that something changed matters, because the header is recomputed from the view
            // model each time. StartWith fires one refresh when WireEvents subscribes, so the
            // header is filled before any property changes.
            Observable.Merge(
                _viewModel.ObservableForProperty(v => v.RemainingItems).ToUnit(),
                _viewModel.ObservableForProperty(v => v.ErroredCount).ToUnit(),
                _viewModel.ObservableForProperty(v => v.ShouldShowConfiguring).ToUnit(),
                _viewModel.ObservableForProperty(v => v.ShouldShowPaused).ToUnit(),
                _viewModel.ObservableForProperty(v => v.ShouldShowPausing).ToUnit(),
                _viewModel.ObservableForProperty(v => v.ShouldShowResuming).ToUnit(),
                _viewModel.ObservableForProperty(v => v.ShouldShowSyncing).ToUnit(),
                _viewModel.ObservableForProperty(v => v.ShouldShowSynced).ToUnit(),
                observableDictionaryChanged.ToUnit()).ObserveOn(RxApp.MainThreadScheduler).StartWith(Unit.Default).
                Subscribe(_ => UpdateSyncStatusButtonAndLabel()).WithScope(_subscriptions);
        }

        /// <summary>
        /// Recomputes the header from current view model state. Only the Syncing and Failed filters
        /// are handled; any other filter value leaves the icon and text unchanged.
        /// </summary>
        private void UpdateSyncStatusButtonAndLabel()
        {
            // Under Syncing the flags are checked in a fixed order (syncing, configuring, paused,
            // synced, pausing), and the first true one wins. If none is true, the previous icon
            // and text stay as they are.
            if (_viewModel.SyncItemsViewModel.SelectedFilter == TransferItemFilter.Syncing)
            {
                if (_viewModel.ShouldShowSyncing)
                {
                    // The image is assigned only when it differs. This works because the static
                    // images are single shared instances, so reference equality identifies them.
                    if (!ReferenceEquals(_statusIcon.Image, _syncingButtonImage))
                    {
                        _statusIcon.Image = _syncingButtonImage;
                    }

                    // The generic "processing" text is the fallback when RemainingItems is zero or
                    // less.
                    var syncStatusString = Resources.Strings.clouddrive_desktop_statuswindow_statusprocessing;
                    // Example: with RemainingItems = 1500, "N0" renders it with group separators
                    // and no decimals (for example "1,500") in the plural string. With 1, the
                    // singular string is used. With 0, the fallback stays.
                    if (_viewModel.RemainingItems > 1)
                    {
                        syncStatusString = string.Format(Resources.Strings.clouddrive_desktop_syncwindow_syncingitems_plural, _viewModel.RemainingItems.ToString("N0"));
                    }
                    else if (_viewModel.RemainingItems == 1)
                    {
                        syncStatusString = string.Format(Resources.Strings.clouddrive_desktop_syncwindow_syncingitems, _viewModel.RemainingItems.ToString("N0"));
                    }
                    _statusDetailLabel.StringValue = syncStatusString;
                }
                else if (_viewModel.ShouldShowConfiguring)
                {
                    _statusIcon.Image = _syncingButtonImage;
                    _statusDetailLabel.StringValue = Resources.Strings.clouddrive_desktop_contextmenu_message_getchanges;
                }
                else if (_viewModel.ShouldShowPaused)
                {
                    _statusIcon.Image = _pausedSyncButtonImage;
                    _statusDetailLabel.StringValue = Resources.Strings.clouddrive_desktop_syncwindow_syncpaused;
                }
                else if (_viewModel.ShouldShowSynced)
                {
                    _statusIcon.Image = _syncCompleteButtonImage;
                    _statusDetailLabel.StringValue = Resources.Strings.clouddrive_desktop_contextmenu_message_transfercomplete;
                }
                else if (_viewModel.ShouldShowPausing)
                {
                    _statusIcon.Image = _pausedSyncButtonImage;
                    _statusDetailLabel.StringValue = Resources.Strings.clouddrive_desktop_syncwindow_pausesync;
                }
                // The text length may have changed, so the label's intrinsic size is invalidated
                // and layout runs now, letting the truncation and the LessThanOrEqual constraint
                // adjust at once.
                _statusDetailLabel.InvalidateIntrinsicContentSize();
                View.LayoutSubtreeIfNeeded();
            }
            else if (_viewModel.SyncItemsViewModel.SelectedFilter == TransferItemFilter.Failed)
            {
                // With ErroredCount = 3 the label shows the failed-to-sync string formatted with
                // "3". With 0, the icon and text are cleared, so the header is blank.
                if (_viewModel.ErroredCount > 0)
                {
                    _statusIcon.Image = _erroredButtonImage;
                    _statusDetailLabel.StringValue = string.Format(Resources.Strings.clouddrive_desktop_syncwindow_failedtosync, _viewModel.ErroredCount.ToString("N0"));
                }
                else
                {
                    _statusIcon.Image = null;
                    _statusDetailLabel.StringValue = string.Empty;
                }
            }
        }

        private static NSImage _syncingButtonImage = NSImage.ImageNamed("sync-icon-blue32");
        private static NSImage _syncCompleteButtonImage = NSImage.ImageNamed("complete-icon-green32");
        private static NSImage _pausedSyncButtonImage = NSImage.ImageNamed("pause-icon-gray32");
        private static NSImage _erroredButtonImage = NSImage.ImageNamed("error-icon32");

        #endregion Private Methods
    }
}
