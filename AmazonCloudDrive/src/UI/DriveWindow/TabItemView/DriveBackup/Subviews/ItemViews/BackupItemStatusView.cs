/*
 * Shows a backup item's status as a right-aligned vertical stack: a main status line that stays in
 * the stack, and a smaller sub-status line that is added or removed as its text appears or
 * empties. SetContext binds the view to a status view model. It paints the current values at once,
 * then subscribes to later changes, replacing any subscriptions left from an earlier view model.
 * Change notifications are moved to the main thread before they touch the text fields.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Helpers;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews
{
    public class BackupItemStatusView : NSStackView
    {
        private NSTextField? _statusTextView;
        private NSTextField? _statusSubTextView;
        /// <summary>
        /// Holds the current view model's subscriptions; it is disposed and replaced on each
        /// SetContext and disposed with the view.
        /// </summary>
        private CompositeDisposable? _scope;

        public BackupItemStatusView()
        {
            Initialize();
        }

        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            Spacing = 1;
            Orientation = NSUserInterfaceLayoutOrientation.Vertical;
            // Trailing alignment in a vertical stack lines both labels up on the right edge.
            Alignment = NSLayoutAttribute.Trailing;
            Identifier = nameof(BackupItemStatusView);

            AddSubviews();
        }

        private void AddSubviews()
        {
            _statusTextView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "BackupView_Status_Text",
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                WantsLayer = true,
                Alignment = NSTextAlignment.Left,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.PrimaryTextColor,
                Font = NSFont.SystemFontOfSize(11)
            };
            // Priority 1 makes the label give way almost first under horizontal pressure, so a
            // long status is truncated in the middle instead of widening the row.
            _statusTextView.SetContentCompressionResistancePriority(1, NSLayoutConstraintOrientation.Horizontal);

            _statusSubTextView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_statusSubTextView),
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                WantsLayer = true,
                Alignment = NSTextAlignment.Left,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.PrimaryTextColor,
                Font = NSFont.SystemFontOfSize(10)
            };
            _statusSubTextView.SetContentCompressionResistancePriority(1, NSLayoutConstraintOrientation.Horizontal);

            // Only the main label is added here. The sub label joins the stack later through
            // UpdateStatusSubText, which uses the stack's view count to tell whether it is
            // showing.
            AddView(_statusTextView!, NSStackViewGravity.Leading);
        }

        private void UpdateStatusText(string text, string? toolTipText, BackupStatusAlertLevel backupStatusAlertLevel)
        {
            _statusTextView!.StringValue = text;
            _statusTextView.ToolTip = toolTipText;
            // Any alert level not listed below falls through to the normal status color.
            switch (backupStatusAlertLevel)
            {
                case BackupStatusAlertLevel.Info:
                    _statusTextView.TextColor = UIExtensions.InfoStatusColor;
                    break;

                case BackupStatusAlertLevel.Warning:
                    _statusTextView.TextColor = UIExtensions.WarningStatusColor;
                    break;

                case BackupStatusAlertLevel.Error:
                    _statusTextView.TextColor = UIExtensions.ErrorStatusColor;
                    break;

                case BackupStatusAlertLevel.Success:
                    _statusTextView.TextColor = UIExtensions.SuccessStatusColor;
                    break;

                default:
                    _statusTextView.TextColor = UIExtensions.NormalStatusColor;
                    break;
            }
        }

        private void UpdateStatusSubText(string? text)
        {
            // Views.Length is 1 when only the main label is shown and 2 when the sub label is also
            // in the stack. Empty text with 2 views removes the sub label. Text with 1 view fills
            // the label and adds it. Text with 2 views only updates it. Empty text with 1 view
            // does nothing. A removed label keeps its old string until it is shown again with new
            // text.
            if (string.IsNullOrEmpty(text) && Views.Length == 2)
                RemoveView(_statusSubTextView!);
            else if (!string.IsNullOrEmpty(text) && Views.Length == 1)
            {
                _statusSubTextView!.StringValue = text!;
                _statusSubTextView.ToolTip = text;
                AddView(_statusSubTextView!, NSStackViewGravity.Trailing);
            }
            else if (!string.IsNullOrEmpty(text) && Views.Length == 2)
            {
                _statusSubTextView!.StringValue = text!;
                _statusSubTextView.ToolTip = text;
            }
        }

        private void WireEvents(BackupItemStatusViewModel backupItemStatusViewModel)
        {
            // Disposing the old scope first stops a previously bound view model from still writing
            // into this view after it is rebound.
            _scope?.Dispose();

            _scope = new CompositeDisposable();

            // A change to either StatusText or StatusAlertLevel rereads all three status
            // properties, including the tooltip; a change to StatusToolTipText alone triggers no
            // update here.
            Observable.Merge(
                    backupItemStatusViewModel.ObservableForPropertyValue(x => x.StatusText).ToUnit(),
                    backupItemStatusViewModel.ObservableForPropertyValue(x => x.StatusAlertLevel).ToUnit())
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => { UpdateStatusText(backupItemStatusViewModel.StatusText, backupItemStatusViewModel.StatusToolTipText, backupItemStatusViewModel.StatusAlertLevel); })
                .WithScope(_scope);

            backupItemStatusViewModel.ObservableForPropertyValue(x => x.StatusSubText)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(UpdateStatusSubText)
                .WithScope(_scope);
        }

        public void SetContext(BackupItemStatusViewModel backupItemStatusViewModel)
        {
            if (backupItemStatusViewModel == null)
                throw new ArgumentNullException(nameof(backupItemStatusViewModel));

            // Applied synchronously, so the view shows the current state before any change
            // notification arrives.
            UpdateStatusText(backupItemStatusViewModel.StatusText, backupItemStatusViewModel.StatusToolTipText, backupItemStatusViewModel.StatusAlertLevel);
            UpdateStatusSubText(backupItemStatusViewModel.StatusSubText);

            WireEvents(backupItemStatusViewModel);
            NeedsDisplay = true;
        }

        public void ToggleStatusFont(bool bold)
        {
            // Keeps the size 11 used at creation and switches only the weight.
            _statusTextView!.Font = bold ? NSFont.BoldSystemFontOfSize(11) : NSFont.SystemFontOfSize(11);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Subscriptions are disposed before the labels, so no pending update reaches a
                // disposed field.
                _scope?.Dispose();

                this.RemoveAllSubviews();
                _statusTextView?.Dispose();
                _statusSubTextView?.Dispose();
            }

            // The references are cleared whether or not disposing is true, dropping this view's
            // hold on the native label objects.
            _scope = null;
            _statusTextView = null;
            _statusSubTextView = null;

            base.Dispose(disposing);
        }
    }
}
