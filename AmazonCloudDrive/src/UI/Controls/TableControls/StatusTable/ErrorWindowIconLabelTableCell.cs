/*
 * Builds an AppKit table cell for an error row: a 22-point icon, a title with extra text beside
 * it, a short subtitle, and a pair of buttons on the trailing edge (a call to action and a
 * dismiss). InitializeViews creates the view tree, and CreateConstraints then lays it out by
 * referencing those same fields, so the views must exist before the constraints run. The buttons
 * stay hidden until the mouse enters the cell. A tracking area, rebuilt whenever AppKit refreshes
 * tracking areas, drives that hover state. RefreshButtonClickActions binds click handlers, and
 * Dispose releases the native views.
 */
using System;
using System.Reactive.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.Utilities;
using IDisposable = System.IDisposable;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    /// <summary>
    /// Text and buttons share one row, so the layout priorities decide which part gives way when
    /// the cell is narrow.
    /// </summary>
    public class ErrorWindowIconLabelTableCell : TableCell
    {
        /// <summary>
        /// Tracking area currently registered for this cell's bounds; kept so it can be removed
        /// when rebuilt and matched in MouseExited.
        /// </summary>
        private NSTrackingArea _trackingArea;
        private NSView _container;
        private NSStackView _textContainer;
        private NSImageView _iconView;
        private NSStackView _titleStackView;
        private NSTextField _titleTextView;
        private NSTextField _subTextView;
        private NSTextField _additionalInfoTextView;
        private NSStackView _buttonsContainer;
        private NSButton _ctaButton;
        private NSButton _dismissButton;
        /// <summary>
        /// Current click subscriptions, held so the next call to RefreshButtonClickActions can drop
        /// them first.
        /// </summary>
        private IDisposable _ctaClickedSubscription;
        private IDisposable _dismissClickedSubscription;

        public ErrorWindowIconLabelTableCell() : base()
        {
        }

        protected override void InitializeViews()
        {
            // Root of the icon and text views; TableCellView exposes it, and it is stretched to
            // fill the cell.
            _container = new NSView
            {
                Identifier = nameof(_container),
                WantsLayer = true,
                TranslatesAutoresizingMaskIntoConstraints = false,
            };

            _iconView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
            };

            _container.AddSubview(_iconView);

            AddTextViews();
            AddCtaButtons();

            // The buttons container was already added to the cell itself in AddCtaButtons, not to
            // _container, so it sits beside _container in the view tree.
            AddSubview(_container);
        }

        protected override void CreateConstraints()
        {
            // Pins the icon at a fixed 22 by 22 points to the container's leading edge, centred
            // vertically.
            AddConstraints(new[]
            {
                // Configure Icon constraints
                _iconView.SameLeadingAs(_container),
                _iconView.WithHeight(22),
                _iconView.WithWidth(22),
                _iconView.CenteredVertically(_container),
            });

            AddTextConstraints();
            AddCtaButtonsConstraints();

            // Stretches the root container over the whole cell, so the buttons' edge constraints
            // follow the cell's edges.
            AddConstraints(_container.FillingView(this));
        }

        public NSImage Icon
        {
            set
            {
                // After Dispose the field is null, so setting an icon then does nothing instead of
                // failing.
                if (_iconView == null)
                {
                    return;
                }

                _iconView.Image = value;
            }
        }

        public NSTextField TextView => _titleTextView;

        public NSTextField SubTextView => _subTextView;

        public string TextValue
        {
            get => _titleTextView.StringValue;
            set => _titleTextView.StringValue = value;
        }

        public string SubTextValue
        {
            get => _subTextView.StringValue;
            set => _subTextView.StringValue = value;
        }

        public string AdditionalTextValue
        {
            get => _additionalInfoTextView.StringValue;
            set => _additionalInfoTextView.StringValue = value;
        }

        public string CtaButtonText
        {
            get => _ctaButton.Title;
            set => _ctaButton.Title = value;
        }

        /// <summary>
        /// Each access builds a new observable from the button; RefreshButtonClickActions uses its
        /// own subscriptions instead.
        /// </summary>
        public IObservable<System.Reactive.Unit> CtaClicked => _ctaButton.AsObservable();

        public IObservable<System.Reactive.Unit> DismissedClicked => _dismissButton.AsObservable();

        public void RefreshButtonClickActions(Action ctaClicked, Action dismissClicked)
        {
            // Disposing the earlier subscriptions first means a second call replaces the handlers:
            // a click then runs only the newest actions, not every action bound so far.
            _ctaClickedSubscription?.Dispose();
            _dismissClickedSubscription?.Dispose();

            // ObserveOn moves each handler call onto the ReactiveUI main-thread scheduler, so the
            // actions may touch UI state.
            _ctaClickedSubscription = _ctaButton.AsObservable()
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(_ => ctaClicked());

            _dismissClickedSubscription = _dismissButton.AsObservable()
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(_ => dismissClicked());
        }

        private void AddTextViews()
        {
            // Vertical stack: the title row on top and the subtitle below, both left aligned.
            _textContainer = new NSStackView
            {
                Identifier = nameof(_textContainer),
                WantsLayer = true,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Alignment = NSLayoutAttribute.Leading,
            };

            _titleStackView = new NSStackView
            {
                Identifier = nameof(_titleStackView),
                WantsLayer = true,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Spacing = 2,
            };

            // The title is bold 12-point text on one line; long titles lose characters in the
            // middle, so both ends stay visible.
            _titleTextView = new NSTextField()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                TextColor = UIExtensions.PrimaryTextColor,
                Bordered = false,
                Editable = false,
                Selectable = false,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                Font = NSFont.BoldSystemFontOfSize(12),
                Alignment = NSTextAlignment.Left,
            };

            // Styled like the title and placed to its right, 2 points apart, inside the horizontal
            // title stack.
            _additionalInfoTextView = new NSTextField()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                TextColor = UIExtensions.PrimaryTextColor,
                Bordered = false,
                Editable = false,
                Selectable = false,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                Font = NSFont.BoldSystemFontOfSize(12),
                Alignment = NSTextAlignment.Left,
            };

            _subTextView = new NSTextField()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                TextColor = UIExtensions.PrimaryTextColor,
                Bordered = false,
                Editable = false,
                Selectable = false,
                MaximumNumberOfLines = 2,
                Font = NSFont.SystemFontOfSize(10),
                Alignment = NSTextAlignment.Left,
            };

            _subTextView.Cell.TruncatesLastVisibleLine = true;

            _titleStackView.SetViews(new[] { _titleTextView, _additionalInfoTextView }, NSStackViewGravity.Leading);
            _textContainer.SetViews(new NSView[] { _titleStackView, _subTextView }, NSStackViewGravity.Center);
            _container.AddSubview(_textContainer);
        }

        private void AddTextConstraints()
        {
            // Required horizontal hugging keeps each view no wider than its text. Compression
            // resistance at the window-size-stay-put level lets that text shrink before anything
            // stronger gives way.
            void SetCompressionAndHugging(NSView view)
            {
                view.SetContentCompressionResistancePriority((float)NSLayoutPriority.WindowSizeStayPut, NSLayoutConstraintOrientation.Horizontal);
                view.SetContentHuggingPriorityForOrientation((float)NSLayoutPriority.Required, NSLayoutConstraintOrientation.Horizontal);
            }

            // The text column spans the container's full height. It starts 8 points right of the
            // icon and ends offset by -20 from the button container's side, so text and buttons do
            // not overlap.
            AddConstraints(new[]
            {
                // Configure text container constraints
                _textContainer.SameHeightAs(_container),
                _textContainer.ToTheRightOf(_iconView).Plus(8),
                _textContainer.CenteredVertically(_container),
                _textContainer.ToTheLeftOf(_buttonsContainer).Plus(-20),
            });

            SetCompressionAndHugging(_titleTextView);
            SetCompressionAndHugging(_additionalInfoTextView);
            SetCompressionAndHugging(_subTextView);
            SetCompressionAndHugging(_textContainer);
        }

        private void AddCtaButtons()
        {
            // Starts hidden; only the hover handling and UpdateTrackingAreas reveal it.
            _buttonsContainer = new NSStackView
            {
                Identifier = nameof(_buttonsContainer),
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Hidden = true
            };

            _ctaButton = new CapsuleButtonSecondary
            {
                Title = Strings.clouddrive_desktop_retry,
                Identifier = "BackupView_ErrorRetry_Button",
                AccessibilityEnabled = true,
            };

            _dismissButton = new CapsuleButtonTertiary
            {
                Title = Strings.clouddrive_desktop_errorwindow_dismiss,
                Identifier = "BackupView_ErrorDismiss_Button",
                AccessibilityEnabled = true,
            };

            _buttonsContainer.SetViews(new[] { _ctaButton, _dismissButton }, NSStackViewGravity.Trailing);
            AddSubview(_buttonsContainer);
        }

        private void AddCtaButtonsConstraints()
        {
            // Resistance 900 beats the text views' window-size-stay-put value, so in a tight row
            // the text truncates and the buttons keep full width.
            _buttonsContainer.SetContentCompressionResistancePriority(900f, NSLayoutConstraintOrientation.Horizontal);

            AddConstraints(new[]
            {
                _buttonsContainer.SameTrailingAs(_container),
                _buttonsContainer.SameBottomAs(_container),
                _buttonsContainer.SameTopAs(_container),
            });
        }

        protected override NSView TableCellView => _container;

        /// <summary>
        /// Any mouse-entered event shows the buttons.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            _buttonsContainer.Hidden = false;
            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            // Hides the buttons only when the exit comes from this cell's own tracking area, so
            // exits reported by any other tracking area leave them visible.
            if (theEvent.TrackingArea == _trackingArea)
            {
                _buttonsContainer.Hidden = true;
            }

            base.MouseExited(theEvent);
        }

        /// <summary>
        /// AppKit calls this when the view's geometry or window changes. The old area is removed
        /// before a new one is added, so only one area matching the current Bounds stays
        /// registered.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            // ActiveAlways keeps hover tracking working even when the window is not key or the app
            // is inactive.
            _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited |
                                                             NSTrackingAreaOptions.ActiveAlways, this, null);
            AddTrackingArea(_trackingArea);

            // A resize or move happens with no enter or exit event, so the hover state is worked
            // out again here. The window's current mouse position is converted from window
            // coordinates (null source view) into this view and tested against Bounds. The buttons
            // stay hidden when the cell has no window.
            _buttonsContainer.Hidden = Window == null || !IsMouseInRect(ConvertPointFromView(Window.MouseLocationOutsideOfEventStream, null), Bounds);
        }

        protected override void Dispose(bool disposing)
        {
            // Native views are disposed only on an explicit dispose. The fields are cleared in
            // every case, so later calls such as the Icon setter see null.
            if (disposing)
            {
                _iconView?.Dispose();
                _titleTextView?.Dispose();
                _subTextView?.Dispose();
                _additionalInfoTextView?.Dispose();
                _titleStackView?.Dispose();
                _textContainer?.Dispose();
                _ctaButton?.Dispose();
                _dismissButton?.Dispose();
                _buttonsContainer?.Dispose();
                _trackingArea?.Dispose();
                _container?.Dispose();
            }

            _iconView = null;
            _titleTextView = null;
            _subTextView = null;
            _additionalInfoTextView = null;
            _titleStackView = null;
            _textContainer = null;
            _ctaButton = null;
            _dismissButton = null;
            _buttonsContainer = null;
            _trackingArea = null;
            _container = null;
            base.Dispose(disposing);
        }
    }
}
