/*
 * Base view for one row in a backup list. It shows the item's name, an overflow menu button and a
 * one-point divider, and, when the simplified upload flag is off, also a stacked info view and a
 * status view. The constructor builds the subviews right away. SetContext must then attach an
 * item: it stores the row's background color, asks the subclass to build its menu, and rebinds
 * every reactive subscription into a fresh Scope. The subscriptions keep the name, selection
 * highlight, tooltip and worker-state callbacks current on the main thread. Subclasses supply the
 * menu, tooltip and worker-state reactions.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using AppKit;
using CoreGraphics;
using CoreText;
using Foundation;
using ReactiveUI;
using Splat;
using Amazon.CloudDrive.UI.Utilities;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews
{
    public abstract class BackupItemView : CustomTooltipView
    {
        /// <summary>
        /// The single tracking area currently registered; UpdateTrackingAreas removes and replaces
        /// it so only one covers the view at a time.
        /// </summary>
        private NSTrackingArea _trackingArea;
        /// <summary>
        /// Color that SetContext stores and OnSelectionChanged restores when the row is deselected.
        /// </summary>
        private NSColor _originalBackgroundColor;
        /// <summary>
        /// Resolved in the constructor and again lazily by EnableCXUploadSimplification while it is
        /// still null.
        /// </summary>
        protected DriveWindowViewModel _driveWindowViewModel;
        /// <summary>
        /// Resized once per type and shared by every row; the 20-point image is for the simplified
        /// layout and the 16-point gray one for the classic layout.
        /// </summary>
        private static readonly NSImage OverflowImage20 = Images.Assets[ImageType.Overflow].Resize(new CGSize(20, 20));
        private static readonly NSImage OverflowImage16 = Images.Assets[ImageType.OverflowGray18].Resize(new CGSize(16, 16));
        /// <summary>
        /// Popup shown by the overflow button only in the simplified layout; the classic layout
        /// pops up the view's Menu instead.
        /// </summary>
        protected CustomPopupMenu _customPopupMenu;
        private NSBox _border;

        /// <summary>
        /// The view model is resolved before Initialize because subview creation reads the flag to
        /// pick fonts, images and layout.
        /// </summary>
        protected BackupItemView()
        {
            _driveWindowViewModel = Locator.Current.GetService<DriveWindowViewModel>(); // for feature flag
            Initialize();
        }

        /// <summary>
        /// Returns false when the view model cannot be resolved, so the classic layout is the
        /// fallback.
        /// </summary>
        protected bool EnableCXUploadSimplification
        {
            get
            {
                _driveWindowViewModel ??= Locator.Current.GetService<DriveWindowViewModel>();
                return _driveWindowViewModel?.EnableCXUploadSimplification ?? false;
            }
        }
        protected NSTextField NameView { get; private set; }
        protected BackupItemStatusView BackupItemStatusView { get; private set; }
        protected SimpleButton OverflowMenuButton { get; private set; }
        protected NSStackView BackupItemInfoView { get; private set; }
        protected Action ClickAction { get; private set; }
        /// <summary>
        /// Holds all subscriptions for the current item; it stays null until the first SetContext
        /// and is replaced on each later one.
        /// </summary>
        protected CompositeDisposable Scope { get; private set; }
        protected abstract void RefreshSummaryToolTip(string toolTip);
        protected abstract void CreateMenu(IBackupItem backupItem);
        protected abstract void OnWorkerStateChanged(AggregatedWorkerState workerState, IBackupTransferState backupTransferState);

        /// <summary>
        /// Only the overflow button and border are placed in the simplified branch, since the info
        /// and status views exist only in the classic layout.
        /// </summary>
        protected virtual void InternalAddConstraints()
        {
            if (EnableCXUploadSimplification)
            {
                // Overflow button - center vertically at right
                AddConstraints(new[]
                {
                    OverflowMenuButton.CenteredVertically(this),
                    OverflowMenuButton.SameTrailingAs(this).Plus(-4),
                    OverflowMenuButton.WithWidth(20),
                    OverflowMenuButton.WithHeight(20),
                    _border.WithHeight(1),
                    _border.SameLeadingAs(this),
                    _border.SameTrailingAs(this)
                });
            }
            else
            {
                // Classic row, traced from the right: the button's trailing edge sits 15 points
                // inside the row, the status view ends 40 points left of the button, and the info
                // view spans from 15 points in from the left to 5 points before the status view.
                // The border gets height 1 and full width, but no vertical position here.
                AddConstraints(new[]
                {
                    NSLayoutConstraint.Create(OverflowMenuButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
                    NSLayoutConstraint.Create(OverflowMenuButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, -15),
                    OverflowMenuButton.WithWidth(16),
                    OverflowMenuButton.WithHeight(16),

                    NSLayoutConstraint.Create(BackupItemStatusView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
                    NSLayoutConstraint.Create(BackupItemStatusView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, OverflowMenuButton, NSLayoutAttribute.Leading, 1, -40),

                    NSLayoutConstraint.Create(BackupItemInfoView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
                    NSLayoutConstraint.Create(BackupItemInfoView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 15),
                    NSLayoutConstraint.Create(BackupItemInfoView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, BackupItemStatusView, NSLayoutAttribute.Leading, 1, -5),
                    NSLayoutConstraint.Create(_border, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 1),
                    NSLayoutConstraint.Create(_border, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                    NSLayoutConstraint.Create(_border, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
                });
            }
        }

        /// <summary>
        /// Runs only through WireEvents, after Scope has been recreated, so every subscription
        /// added here is dropped on the next rebind. Subclasses call this base version first and
        /// then add their own subscriptions.
        /// </summary>
        protected virtual void InternalWireEvents(IBackupItem backupItem, IGlobalBackupTransferState globalBackupTransferState)
        {
            // Each non-null WorkerState value adds a nested subscription to its State changes
            // through OnWorkerStateAvailable.
            globalBackupTransferState
                .ObservableForPropertyValue(x => x.WorkerState)
                .Where(x => x != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe( workerState => OnWorkerStateAvailable(workerState, backupItem.State ))
                .WithScope(Scope);

            OverflowMenuButton
                .AsObservable()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    if (EnableCXUploadSimplification)
                    {
                        _customPopupMenu?.PopUpMenu(OverflowMenuButton, null);
                    }
                    else
                    {
                        // Pops up the menu with its first item placed at the button's origin, in
                        // the button's coordinates; nothing happens while Menu is null.
                        Menu?.PopUpMenu(Menu.ItemAt(0), CGPoint.Empty, OverflowMenuButton);
                    }
                })
                .WithScope(Scope);

            backupItem
                .ObservableForPropertyValue(x => x.Name)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(name => NameView.StringValue = name)
                .WithScope(Scope);

            backupItem
                .ObservableForPropertyValue(x => x.Selected)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(OnSelectionChanged)
                .WithScope(Scope);

            // The stats summary text is passed to the subclass, which decides how it becomes a
            // tooltip.
            backupItem.State
                .ObservableForPropertyValue(x => x.StatsSummary)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(RefreshSummaryToolTip)
                .WithScope(Scope);
        }

        protected virtual void InternalAddSubviews()
        {
            // A read-only, non-selectable label. The simplified layout truncates at the tail and
            // uses a 16-point font; the classic layout truncates in the middle and uses a 13-point
            // system font.
            NameView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_BackupName_Text",
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                WantsLayer = true,
                Alignment = NSTextAlignment.Left,
                LineBreakMode = EnableCXUploadSimplification ? NSLineBreakMode.TruncatingTail : NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.PrimaryTextColor,
                Font = EnableCXUploadSimplification ?
                    UIExtensions.GetEmberFontOrDefault(16f, UIExtensions.FontWeight.Regular):
                    NSFont.SystemFontOfSize(13)
            };

            // Priority 1 makes the name the first thing to shrink and truncate when horizontal
            // space runs short, rather than crowding the status view or button.
            NameView.SetContentCompressionResistancePriority(1f, NSLayoutConstraintOrientation.Horizontal);

            OverflowMenuButton = new SimpleButton
            {
                Identifier = "BackupView_OverflowMenu_Button",
                Image = EnableCXUploadSimplification
                    ? OverflowImage20
                    : OverflowImage16,
                PreventMouseUpPropagation = true
            };

            OverflowMenuButton.SetIdentifier("BackupView_OverflowMenu_Button");

            // h border
            _border = new NSBox(CGRect.Empty)
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BoxType = NSBoxType.NSBoxCustom,
                Identifier = "_border",
                BorderType = NSBorderType.LineBorder,
                BorderColor = UIExtensions.DividerColor
            };

            AddSubview(OverflowMenuButton);
            AddSubview(_border);

            // The simplified layout stops here, with no info stack, no status view and no
            // constraints added. BackupItemStatusView stays null, which is why later uses check
            // the flag first.
            if (EnableCXUploadSimplification) return;

            BackupItemInfoView = new NSStackView
            {
                Identifier = "BackupItemInfoView",
                TranslatesAutoresizingMaskIntoConstraints = false,
                Spacing = 1,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Alignment = NSLayoutAttribute.Leading
            };

            BackupItemInfoView.AddView(NameView, NSStackViewGravity.Center);

            BackupItemStatusView = new BackupItemStatusView();
            AddSubview(BackupItemInfoView);
            AddSubview(BackupItemStatusView);

            // Constraints are added last because they refer to views that must already be in the
            // hierarchy.
            InternalAddConstraints();
        }

        /// <summary>
        /// Can be called again to rebind the row to another item. CreateMenu runs before WireEvents
        /// because subclass subscriptions set the Enabled state of menu items that CreateMenu
        /// builds. The color is stored first so deselection has something to restore.
        /// </summary>
        public void SetContext(IBackupItem backupItem, Action clickAction, IGlobalBackupTransferState globalBackupTransferState, NSColor originalBackgroundColor)
        {
            if (backupItem == null)
            {
                throw new ArgumentNullException(nameof(backupItem), @"[NullGuard] backupItem is null.");
            }
            if (clickAction == null)
            {
                throw new ArgumentNullException(nameof(clickAction), @"[NullGuard] clickAction is null.");
            }
            if (globalBackupTransferState == null)
            {
                throw new ArgumentNullException(nameof(globalBackupTransferState), @"[NullGuard] globalBackupTransferState is null.");
            }
            if (originalBackgroundColor == null)
            {
                throw new ArgumentNullException(nameof(originalBackgroundColor), @"[NullGuard] originalBackgroundColor is null.");
            }

            _originalBackgroundColor = originalBackgroundColor;
            this.SetBackgroundColor(originalBackgroundColor);
            ClickAction = clickAction;
            CreateMenu(backupItem);

            if (!EnableCXUploadSimplification)
            {
                BackupItemStatusView.SetContext(backupItem.StatusViewModel);
            }

            WireEvents(backupItem, globalBackupTransferState);
            NeedsDisplay = true;
        }

        /// <summary>
        /// Any mouse-up inside the row runs the click action; before SetContext it does nothing.
        /// </summary>
        public override void MouseUp(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent), @"[NullGuard] theEvent is null.");
            }
            ClickAction?.Invoke();
        }

        /// <summary>
        /// AppKit calls this when geometry changes, so the area is rebuilt to match the current
        /// Bounds.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            // dispose of the old one if any
            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            // create a tracking area for the entire view
            _trackingArea = new NSTrackingArea(
                Bounds,
                NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways,  // track while the window is not even the key window
                this,  // the view owner
                null  // no userinfo dictionary
            );

            AddTrackingArea(_trackingArea);
        }

        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            WantsLayer = true;

            InternalAddSubviews();
        }

        /// <summary>
        /// Highlights the selected row and restores the stored color otherwise. Only the classic
        /// layout switches between bold and regular 13-point fonts; the simplified font is the same
        /// in both states.
        /// </summary>
        private void OnSelectionChanged(bool selected)
        {
            if (selected)
            {
                this.SetBackgroundColor(Theme.Colors.Secondary5.GetNSColor());
                NameView.Font = EnableCXUploadSimplification
                    ? UIExtensions.GetEmberFontOrDefault(16f, UIExtensions.FontWeight.Regular)
                    : NSFont.BoldSystemFontOfSize(13);
            }
            else
            {
                this.SetBackgroundColor(_originalBackgroundColor);
                NameView.Font = EnableCXUploadSimplification
                    ? UIExtensions.GetEmberFontOrDefault(16f, UIExtensions.FontWeight.Regular)
                    : NSFont.SystemFontOfSize(13);
            }

            if (!EnableCXUploadSimplification)
            {
                BackupItemStatusView.ToggleStatusFont(selected);
            }
        }

        /// <summary>
        /// Disposing the old Scope first ends the previous item's subscriptions, so a recycled row
        /// stops reacting to the item it used to show.
        /// </summary>
        private void WireEvents(IBackupItem backupItem, IGlobalBackupTransferState globalBackupTransferState)
        {
            Scope?.Dispose();
            Scope = new CompositeDisposable();

            InternalWireEvents(backupItem, globalBackupTransferState);
        }

        /// <summary>
        /// Each worker-state instance adds one more subscription to Scope; all of them are released
        /// together when Scope is disposed.
        /// </summary>
        private void OnWorkerStateAvailable(IWorkerState workerState, IBackupTransferState backupTransferState)
        {
            // hasn't been wired yet
            if (Scope == null)
            {
                return;
            }

            Scope.Add(
                workerState
                    .ObservableForPropertyValue(x => x.State)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(
                        currentWorkerState => OnWorkerStateChanged(currentWorkerState, backupTransferState)
                    )
            );
        }

        /// <summary>
        /// Child views are disposed only on an explicit dispose, but their references are cleared
        /// on both paths before the base class runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _trackingArea?.Dispose();
                Scope?.Dispose();
                NameView?.Dispose();
                BackupItemStatusView?.Dispose();
                OverflowMenuButton?.Dispose();
                _border?.Dispose();
            }

            NameView = null;
            BackupItemStatusView = null;
            OverflowMenuButton = null;
            _border = null;
            _trackingArea = null;
            Scope = null;

            base.Dispose(disposing);
        }
    }
}
