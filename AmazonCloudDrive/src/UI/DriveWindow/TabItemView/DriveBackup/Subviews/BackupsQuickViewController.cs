/*
 * Builds the backup quick-view panel and picks one of two layouts once, in the constructor, from
 * the drive window view model's EnableCXUploadSimplification flag. With the flag on, the view is a
 * BackupsPanelView, and the controller only forwards its add-backup clicks and tells it to show or
 * hide its add-backup item. With the flag off, the controller builds a header, a scroll view
 * holding the scheduled-backup table and a drag-and-drop hint bar itself, using Auto Layout
 * constraints. In both layouts, reactive subscriptions on BackupItemsViewModel run on the main
 * thread: an empty scheduled-item list shows an add-backup item view and a non-empty one removes
 * it, and in the manual layout a one-time backup item view is swapped in or out. Every
 * subscription is held in one CompositeDisposable, which Dispose releases before tearing down the
 * subviews.
 */
using System;
using System.Collections.Specialized;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews;

using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Utilities;
using CoreGraphics;
using NullGuard;
using ReactiveUI;
using Splat;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews
{
    public class BackupsQuickViewController : NSViewController
    {
        /// <summary>
        /// Holds every subscription made by WireEvents; disposing it also detaches the
        /// CollectionChanged handlers through the remove delegates given to FromEventPattern.
        /// </summary>
        private readonly IDisposable _eventsSubscriptions;
        /// <summary>
        /// Resolved from Splat's service locator rather than passed in; its flag is read again in
        /// WireEvents and ToggleOneTimeBackupItemView, so all three places agree on the layout.
        /// </summary>
        private readonly DriveWindowViewModel _driveWindowViewModel;

        /// <summary>
        /// The fields from here to _addBackupItemViewConstraints are set only by the manual layout
        /// path; under the simplified layout they stay null.
        /// </summary>
        private NSView _headerContainer;
        private NSTextField _scheduledBackupItemsTitle;
        private NSBox _scheduledBackupHeaderDivider;
        private BackupItemsTableView _scheduledBackupItemsTableView;
        private NSScrollView _scheduledBackupTableScrollView;

        private NSBox _divider;
        private NSView _dragDropContainerView;
        private NSTextField _dragDropText;

        private OneTimeBackupItemView _oneTimeBackupItemView;
        /// <summary>
        /// Kept next to the view it positions so exactly these constraints can be removed from View
        /// when the one-time item view is replaced or hidden.
        /// </summary>
        private NSLayoutConstraint[] _oneTimeBackupItemViewConstraints;

        private AddBackupItemViewController _addBackupItemViewController;
        private NSView _addBackupItemView;
        /// <summary>
        /// Same pairing as the one-time item view: these constraints are removed before a new add
        /// view is added, so stale constraints never pile up on View.
        /// </summary>
        private NSLayoutConstraint[] _addBackupItemViewConstraints;
     
        /// <summary>
        /// Assigned only on the simplified layout path; in the manual layout it stays null.
        /// </summary>
        private BackupsPanelView _backupsPanelView;

        public BackupsQuickViewController(BackupScreenViewModel backupScreenViewModel)
        {
            // Rejects a null argument up front, before any view is built or any service is looked
            // up.
            if (backupScreenViewModel == null)
            {
                throw new ArgumentNullException(nameof(backupScreenViewModel), "[NullGuard] backupScreenViewModel is null.");
            }
            _driveWindowViewModel = Locator.Current.GetService<DriveWindowViewModel>();
            if (_driveWindowViewModel.EnableCXUploadSimplification)
            {
                    // View and _backupsPanelView must both be set before WireEvents runs, because
                    // the simplified branch of WireEvents subscribes to
                    // _backupsPanelView.OnAddBackupClick.
                    View = _backupsPanelView = new BackupsPanelView(backupScreenViewModel.BackupItemsViewModel);
                    _eventsSubscriptions = WireEvents(backupScreenViewModel);
            }
            else
            {
                View = new NSView()
                {
                    AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable,
                    Identifier = "BackupsQuickViewController"
                };
                // Order matters: the table's constraints refer to both _headerContainer and
                // _dragDropContainerView, so those two must exist in View before
                // InitBackupItemsTable runs.
                InitHeaderView();
                InitDragDropInformationView();
                InitBackupItemsTable(backupScreenViewModel.BackupItemsViewModel);
                _eventsSubscriptions = WireEvents(backupScreenViewModel);
            }   
        }

        /// <summary>
        /// Returns null in the manual layout, because _backupsPanelView is never assigned there.
        /// </summary>
        public NSView BackupsTableView => _backupsPanelView;

        /// <summary>
        /// Builds the subscriptions for whichever layout the flag selected. Every callback is
        /// marshalled to RxApp.MainThreadScheduler because it adds or removes views. The whole set
        /// is returned as one disposable for the constructor to keep.
        /// </summary>
        private IDisposable WireEvents(BackupScreenViewModel backupScreenViewModel)
        {
            var compositeDisposable = new CompositeDisposable();
            if (_driveWindowViewModel.EnableCXUploadSimplification)
            {
                // A click on the panel's add button runs AddScheduledBackupCommand with no
                // parameter.
                _backupsPanelView.OnAddBackupClick
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                    {
                            backupScreenViewModel.AddScheduledBackupCommand.Execute(null);
                    })
                    .WithScope(compositeDisposable);

                // Fires on each add, remove or reset within the scheduled-items collection. The
                // count is read fresh each time: a change that leaves zero items shows the add
                // item, and any other count removes it.
                Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                        h => backupScreenViewModel.BackupItemsViewModel.ScheduledBackupItems.CollectionChanged += h,
                        h => backupScreenViewModel.BackupItemsViewModel.ScheduledBackupItems.CollectionChanged -= h)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                                {
                                    if (backupScreenViewModel.BackupItemsViewModel.ScheduledBackupItems.Count == 0)
                                    {
                                        _backupsPanelView.ShowAddBackupItemView(backupScreenViewModel);
                                    }
                                    else
                                    {
                                        _backupsPanelView.RemoveAddBackupItemView();
                                    }
                                })
                    .WithScope(compositeDisposable);

                // The CollectionChanged handler is attached to the collection instance that exists
                // at subscription time, so replacing the whole ScheduledBackupItems collection is
                // caught here instead. The same empty-or-not rule is applied to the new
                // collection.
                backupScreenViewModel.BackupItemsViewModel.ObservableForPropertyValue(x => x.ScheduledBackupItems)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(items =>
                    {
                        if (items.Count == 0)
                        {
                            _backupsPanelView.ShowAddBackupItemView(backupScreenViewModel);
                        }
                        else
                        {
                            _backupsPanelView.RemoveAddBackupItemView();
                        }
                    })
                    .WithScope(compositeDisposable);
                // Returns early, so the one-time backup item is never observed under the
                // simplified layout.
                return compositeDisposable;
            }

            // Each new OneTimeBackupItem value, including null, rebuilds or removes the one-time
            // item view.
            backupScreenViewModel.BackupItemsViewModel
                .ObservableForPropertyValue(x => x.OneTimeBackupItem)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(item =>
                {
                    ToggleOneTimeBackupItemView(item, backupScreenViewModel.BackupItemsViewModel);
                })
                .WithScope(compositeDisposable);

            Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    h => backupScreenViewModel.BackupItemsViewModel.ScheduledBackupItems.CollectionChanged += h,
                    h => backupScreenViewModel.BackupItemsViewModel.ScheduledBackupItems.CollectionChanged -= h)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // Same rule as the simplified branch, but it drives this controller's own
                    // add-backup item view instead of the panel's.
                    if(backupScreenViewModel.BackupItemsViewModel.ScheduledBackupItems.Count == 0)
                    {
                        ShowAddBackupItemView(backupScreenViewModel); }
                    else
                    {
                        RemoveAddBackupItemView();
                    }
                })
                .WithScope(compositeDisposable);

            backupScreenViewModel.BackupItemsViewModel.ObservableForPropertyValue(x => x.ScheduledBackupItems)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(items =>
                {
                    if (items.Count == 0)
                    {
                         ShowAddBackupItemView(backupScreenViewModel);
                    }
                    else
                    {
                        RemoveAddBackupItemView();
                    }
                })
                .WithScope(compositeDisposable);

            return compositeDisposable;
        }

        /// <summary>
        /// Places a 40-point header container 10 points from the top, leading and trailing edges of
        /// View. The section title fills the header's width, is left-aligned and is centred
        /// vertically.
        /// </summary>
        private void InitHeaderView()
        {
            _headerContainer = new NSView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_headerContainer)
            };
            View.AddSubview(_headerContainer);

            _scheduledBackupItemsTitle = UIExtensions.NewInstruction(Strings.clouddrive_desktop_backup_scheduledbackupheader, "BackupView_ScheduleBackup_Title");
            _scheduledBackupItemsTitle.Alignment = NSTextAlignment.Left;
            _headerContainer.AddSubview(_scheduledBackupItemsTitle);
            
            View.AddConstraints(
                _headerContainer
                    .WithHeight(40),
                _headerContainer.SameTopAs(View).Plus(10),
                _headerContainer.SameLeadingAs(View).Plus(10),
                _headerContainer.SameTrailingAs(View).Plus(-10),

                _scheduledBackupItemsTitle.SameLeadingAs(_headerContainer),
                _scheduledBackupItemsTitle.SameTrailingAs(_headerContainer),
                _scheduledBackupItemsTitle.CenteredVertically(_headerContainer)
            );
        }
       
        /// <summary>
        /// Creates the scheduled-backup table inside a scroll view. The scroll view spans the full
        /// width, from the bottom of the header down to 70 points above the top of the drag-drop
        /// bar. Its initial View.Frame is overridden by these constraints, because
        /// TranslatesAutoresizingMaskIntoConstraints is false.
        /// </summary>
        private void InitBackupItemsTable(BackupItemsViewModel backupItemsViewModel)
        {
            _scheduledBackupItemsTableView = new BackupItemsTableView(backupItemsViewModel);
            _scheduledBackupTableScrollView = new NSScrollView(View.Frame)
            {
                DocumentView = _scheduledBackupItemsTableView,

                TranslatesAutoresizingMaskIntoConstraints = false,

                HasHorizontalScroller   = true,
                HasVerticalScroller     = true,

                HorizontalScrollElasticity  = NSScrollElasticity.None,
                ScrollerStyle               = NSScrollerStyle.Overlay,

                AutohidesScrollers          = true,
                Identifier = "_scheduledBackupTableScrollView"
            };
            // Makes the clip view redraw its content while scrolling instead of copying pixels
            // that were already drawn.
            _scheduledBackupTableScrollView.ContentView.CopiesOnScroll = false;            
            View.AddSubview(_scheduledBackupTableScrollView);
            
            View.AddConstraints(
                NSLayoutConstraint.Create(_scheduledBackupTableScrollView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerContainer, NSLayoutAttribute.Bottom, multiplier: 1f, constant:0f),
                NSLayoutConstraint.Create(_scheduledBackupTableScrollView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, multiplier: 1f, constant: 0f),
                NSLayoutConstraint.Create(_scheduledBackupTableScrollView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, multiplier: 1f, constant: 0f),
                NSLayoutConstraint.Create(_scheduledBackupTableScrollView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _dragDropContainerView, NSLayoutAttribute.Top, multiplier: 1f, constant: -70f)
            );
        }

        /// <summary>
        /// Builds a 60-point bar pinned to the bottom and to both sides of View, with a 1-point
        /// divider along its top edge and the hint text centred in it.
        /// </summary>
        private void InitDragDropInformationView()
        {
            _dragDropContainerView = new NSView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_dragDropContainerView)
            };

            _divider = UIExtensions.NewDivider();
            _dragDropText = UIExtensions.NewInstruction(Strings.clouddrive_desktop_backupscreen_dragdrop_message, "BackupView_DragAndDrop_Text");
            // A horizontal compression resistance of priority 1 lets the text be squeezed before
            // the 16-point margin constraints below are broken.
            _dragDropText.SetContentCompressionResistancePriority(1, NSLayoutConstraintOrientation.Horizontal);

            _dragDropContainerView.AddSubview(_divider);
            _dragDropContainerView.AddSubview(_dragDropText);
            View.AddSubview(_dragDropContainerView);

            View.AddConstraints(
                _dragDropContainerView.WithHeight(60),

                _dragDropContainerView.SameLeadingAs(View),
                _dragDropContainerView.SameTrailingAs(View),
                _dragDropContainerView.SameBottomAs(View),

                _divider.WithHeight(1),
                _divider.SameTopAs(_dragDropContainerView),
                _divider.SameLeadingAs(_dragDropContainerView),
                _divider.SameTrailingAs(_dragDropContainerView),

                _dragDropText.CenteredVertically(_dragDropContainerView),
                _dragDropText.CenteredHorizontally(_dragDropContainerView),

                _dragDropText.SameLeadingAs(_dragDropContainerView).OrGreaterThan().Plus(16),
                _dragDropText.SameTrailingAs(_dragDropContainerView).OrLessThan().Plus(-16)
            );
        }

        /// <summary>
        /// A null item removes the current view, disposes it and removes its constraints. A
        /// non-null item replaces any existing view with a new one. Each step tolerates nulls, so
        /// hiding when nothing is shown just leaves both fields null.
        /// </summary>
        private void ToggleOneTimeBackupItemView([AllowNull] IBackupItem oneTimeBackupItem, BackupItemsViewModel backupItemsViewModel)
        {
            if (oneTimeBackupItem == null)
            {
                _oneTimeBackupItemView?.RemoveFromSuperview();
                _oneTimeBackupItemView?.Dispose();

                if (_oneTimeBackupItemViewConstraints != null)
                {
                    View.RemoveConstraints(_oneTimeBackupItemViewConstraints);
                }
                _oneTimeBackupItemView = null;
                _oneTimeBackupItemViewConstraints = null;
            }
            else
            {
                // Under the simplified layout no one-time view is built, so a non-null item is
                // ignored here.
                if (_driveWindowViewModel.EnableCXUploadSimplification)
                {
                    return;
                }
                // The old constraints are removed before the old view is dropped, and the new view
                // is added to View before its own constraints are created and added.
                if (_oneTimeBackupItemViewConstraints != null)
                {
                    View.RemoveConstraints(_oneTimeBackupItemViewConstraints);
                }
                _oneTimeBackupItemView?.RemoveFromSuperview();
                _oneTimeBackupItemView?.Dispose();
                _oneTimeBackupItemView = new OneTimeBackupItemView();
                // Clicking the view runs SelectBackupCommand with this same item. The view also
                // receives the global transfer state and the shared background colour.
                _oneTimeBackupItemView.SetContext(oneTimeBackupItem, () =>
                {
                    backupItemsViewModel.SelectBackupCommand.Execute(oneTimeBackupItem);
                }, backupItemsViewModel.GlobalBackupTransferState, UIExtensions.BackgroundColor);

                View.AddSubview(_oneTimeBackupItemView);

                // The view is 60 points high, with its top 10 points below the scroll view and its
                // bottom at the drag-drop bar. Because the table ends 70 points above that bar, 10
                // + 60 fills the 70-point gap exactly.
                _oneTimeBackupItemViewConstraints = new[]
                {  
                    NSLayoutConstraint.Create(_oneTimeBackupItemView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, multiplier: 1f, constant: 60f),
                    NSLayoutConstraint.Create(_oneTimeBackupItemView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _scheduledBackupTableScrollView, NSLayoutAttribute.Bottom, multiplier: 1f, constant: 10f),
                    NSLayoutConstraint.Create(_oneTimeBackupItemView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, multiplier: 1f, constant: 0f),
                    NSLayoutConstraint.Create(_oneTimeBackupItemView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, multiplier: 1f, constant: 0f),
                    NSLayoutConstraint.Create(_oneTimeBackupItemView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _dragDropContainerView, NSLayoutAttribute.Top, multiplier: 1f, constant: 0f),
                };

                View.AddConstraints(_oneTimeBackupItemViewConstraints);
            }
        }

        /// <summary>
        /// Both the CollectionChanged and property subscriptions can call this, so it clears any
        /// existing add view first and the same view is never shown twice. A new
        /// AddBackupItemViewController is created on every call.
        /// </summary>
        private void ShowAddBackupItemView(BackupScreenViewModel backupScreenViewModel)
        {
            RemoveAddBackupItemView();

            _addBackupItemViewController = new AddBackupItemViewController(backupScreenViewModel);
            _addBackupItemView = _addBackupItemViewController.View;

            View.AddSubview(_addBackupItemView);
            // Placed below the header, 60 points high and inset 16 points on both sides. It has no
            // bottom constraint and sits over the top of the table area.
            _addBackupItemViewConstraints = new[]
            {
                _addBackupItemView.Below(_headerContainer),
                _addBackupItemView.WithHeight(60),

                _addBackupItemView.SameLeadingAs(View).Plus(16),
                _addBackupItemView.SameTrailingAs(View).Plus(-16),
            };
            View.AddConstraints(_addBackupItemViewConstraints);
        }

        /// <summary>
        /// Removes the constraints first, then removes the view from View and disposes its
        /// controller. All three fields are then cleared, so the next ShowAddBackupItemView call
        /// starts from an empty state.
        /// </summary>
        private void RemoveAddBackupItemView()
        {
            if (_addBackupItemViewConstraints != null)
            {
                View.RemoveConstraints(_addBackupItemViewConstraints);
            }
            _addBackupItemView?.RemoveFromSuperview();
            _addBackupItemViewController?.Dispose();

            _addBackupItemViewController = null;
            _addBackupItemView = null;
            _addBackupItemViewConstraints = null;
        }

        /// <summary>
        /// The subscriptions are disposed first, so no main-thread callback can rebuild subviews
        /// while they are being torn down. The fields are set to null whether or not disposing is
        /// true, and then the base class finishes the disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _eventsSubscriptions?.Dispose();
                _scheduledBackupItemsTitle?.Dispose();
                _headerContainer?.Dispose();
                _scheduledBackupHeaderDivider?.Dispose();
                _scheduledBackupItemsTableView?.Dispose();
                _scheduledBackupTableScrollView?.Dispose();
                _oneTimeBackupItemView?.Dispose();
                _dragDropText?.Dispose();
                _dragDropContainerView?.Dispose();
                _addBackupItemViewController?.Dispose();
                _addBackupItemView?.Dispose();
            }
            _scheduledBackupItemsTitle = null;
            _headerContainer = null;
            _scheduledBackupHeaderDivider = null;
            _scheduledBackupItemsTableView = null;
            _scheduledBackupTableScrollView = null;
            _oneTimeBackupItemView = null;
            _dragDropText = null;
            _dragDropContainerView = null;
            _addBackupItemViewController = null;
            _addBackupItemView = null;

            base.Dispose(disposing);
        }
    }
}
