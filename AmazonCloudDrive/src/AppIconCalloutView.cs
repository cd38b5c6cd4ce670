/*
 * Shows an icon, title and wrapped message as a popover callout beside a given view, laid out in
 * code with Auto Layout. ShowBalloonTip builds the view and wraps it in a controller and popover.
 * It then subscribes to ClosePopoverCalloutEvent with a handler that removes itself and closes
 * that popover. The view posts the same notification when its timer fires after the timeout or
 * when it is clicked. Observers register by name with no sender filter and posts carry a null
 * object, so one callout's timeout or click closes every callout that is open.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive
{
    // Designer props are ignored for Xib-less view. Use Auto-Layout
    [Register("AppIconCalloutView")]
    public class AppIconCalloutView : NSView
    {
        NSTextField _titleLabel;
        NSTextField _messageLabel;
        NSImageView _iconImageView;
        string _title;
        string _message;
        NSImage _icon;
        /// <summary>
        /// Milliseconds before the timer in Initialize posts the close notification.
        /// </summary>
        int _timeout;
        NSTimer _fadeTimer;
        /// <summary>
        /// Token from AddObserver, removed either by the notification handler or by Dispose.
        /// </summary>
        NSObject _popoverObserverToken;

        public static void ShowBalloonTip(string title, string message, NSView relativeTo, int timeout)
        {
            if (title == null) throw new ArgumentNullException(nameof(title));
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (relativeTo == null) throw new ArgumentNullException(nameof(relativeTo));
            // ImageNamed returns null when no image has that name, and the constructor then throws
            // ArgumentNullException.
            var popoverView = new AppIconCalloutView(title, message, timeout, NSImage.ImageNamed("CD-icon"));
            var popoverViewController = new NSViewController {View = popoverView};
            var popover = new NSPopover {ContentViewController = popoverViewController};
            // The token is kept on the view so Dispose can also remove the observer if the callout
            // never closed.
            popoverView._popoverObserverToken = NSNotificationCenter.DefaultCenter.AddObserver(Constants.ClosePopoverCalloutEvent,
                (NSNotification notify) =>
                {
                    // even though the object already knows it's observer may be removed, for some reason, it does not unregister
                    NSNotificationCenter.DefaultCenter.RemoveObserver(popoverView._popoverObserverToken);
                    popover?.PerformClose(null);
                });

            // An empty positioning rect makes the popover use relativeTo's bounds, attaching to
            // its min-Y edge.
            var popOverPosition = CGRect.Empty;
            popover.Show(popOverPosition, relativeTo, NSRectEdge.MinYEdge);
        }

        public AppIconCalloutView(string title, string message, int timeout, NSImage icon)
        {
            if (title == null) throw new ArgumentNullException(nameof(title));
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (icon == null) throw new ArgumentNullException(nameof(icon));
            _title = title;
            _message = message;
            _timeout = timeout;
            _icon = icon;
            Initialize();
            // Force a layout pass to determine height
            LayoutSubtreeIfNeeded();
        }

        void Initialize()
        {
            // StringForKey returns null when the default is absent (light appearance), so Equals
            // is false and light-mode colours are used.
            var isDarkStyle = "dark".Equals(NSUserDefaults.StandardUserDefaults.StringForKey("AppleInterfaceStyle"),
                                             StringComparison.InvariantCultureIgnoreCase);
            // Populate the main title label
            _titleLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = _title,
                Identifier = "_titleLabel",
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Font = NSFont.SystemFontOfSize(15),
                TextColor = isDarkStyle ? NSColor.White : UIExtensions.PrimaryTextColor
            };
            // Required (1000) vertical compression resistance stops the label being squeezed, so
            // the forced layout pass sizes the view from content height.
            _titleLabel.SetContentCompressionResistancePriority(1000, NSLayoutConstraintOrientation.Vertical);

            // Populate the main message label
            _messageLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = _message,
                Identifier = "_messageLabel",
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Font = NSFont.SystemFontOfSize(12),
                TextColor = isDarkStyle ? NSColor.White : UIExtensions.PrimaryTextColor,
                PreferredMaxLayoutWidth = 275
            };
            _messageLabel.Cell.LineBreakMode = NSLineBreakMode.ByWordWrapping;
            _messageLabel.Cell.UsesSingleLineMode = false;
            // Multi-line word wrapping lets long messages grow downward instead of widening the
            // callout.
            _messageLabel.Cell.Wraps = true;
            _messageLabel.SetContentCompressionResistancePriority(1000, NSLayoutConstraintOrientation.Vertical);

            _iconImageView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = _icon,
                Identifier = "_iconImageView",
            };
            _iconImageView.SetContentCompressionResistancePriority(1000, NSLayoutConstraintOrientation.Vertical);

            // Add our subviews
            AddSubview(_titleLabel);
            AddSubview(_messageLabel);
            AddSubview(_iconImageView);

            // Then set our auto-layout constraint.  Note we will have to force a View layout pass to determine
            // height.
            AddConstraints(new NSLayoutConstraint[]
                {
                    NSLayoutConstraint.Create(_iconImageView, NSLayoutAttribute.Top, NSLayoutRelation.Equal,this, NSLayoutAttribute.Top, 1, 14),
                    NSLayoutConstraint.Create(_iconImageView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,this, NSLayoutAttribute.Leading, 1, 14),
                    NSLayoutConstraint.Create(_iconImageView, NSLayoutAttribute.Width, NSLayoutRelation.Equal,null, NSLayoutAttribute.NoAttribute, 1, 36),
                    NSLayoutConstraint.Create(_iconImageView, NSLayoutAttribute.Height, NSLayoutRelation.Equal,null, NSLayoutAttribute.NoAttribute, 1, 36),
                    NSLayoutConstraint.Create(_titleLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal,_iconImageView, NSLayoutAttribute.Top, 1, 0),
                    NSLayoutConstraint.Create(_titleLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,_iconImageView, NSLayoutAttribute.Trailing, 1, 14),
                    NSLayoutConstraint.Create(_messageLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal,_titleLabel, NSLayoutAttribute.Bottom, 1, 0),
                    NSLayoutConstraint.Create(_messageLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,_titleLabel, NSLayoutAttribute.Leading, 1, 0),
                    NSLayoutConstraint.Create(_messageLabel, NSLayoutAttribute.Width, NSLayoutRelation.LessThanOrEqual,null, NSLayoutAttribute.NoAttribute, 1, 275),
                    NSLayoutConstraint.Create(this, NSLayoutAttribute.Trailing, NSLayoutRelation.GreaterThanOrEqual,_titleLabel, NSLayoutAttribute.Trailing, 1, 14),
                    NSLayoutConstraint.Create(this, NSLayoutAttribute.Trailing, NSLayoutRelation.GreaterThanOrEqual,_messageLabel, NSLayoutAttribute.Trailing, 1, 14),
                    NSLayoutConstraint.Create(this, NSLayoutAttribute.Bottom, NSLayoutRelation.GreaterThanOrEqual,_iconImageView, NSLayoutAttribute.Bottom, 1, 14),
                    NSLayoutConstraint.Create(this, NSLayoutAttribute.Bottom, NSLayoutRelation.GreaterThanOrEqual,_messageLabel, NSLayoutAttribute.Bottom, 1, 14),
                });
            // Non-repeating timer. It posts the notification rather than closing the popover
            // itself, because only ShowBalloonTip's observer holds the popover.
            _fadeTimer = NSTimer.CreateScheduledTimer(TimeSpan.FromMilliseconds(_timeout), timer =>
                {
                    NSNotificationCenter.DefaultCenter.PostNotificationName(Constants.ClosePopoverCalloutEvent, null);
                });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the observer if the handler has not already done so; nulling the fields
                // makes a second Dispose a no-op.
                if(_popoverObserverToken != null) NSNotificationCenter.DefaultCenter.RemoveObserver(_popoverObserverToken);
                _popoverObserverToken?.Dispose();
                _popoverObserverToken = null;
                _titleLabel?.Dispose();
                _titleLabel = null;
                _messageLabel?.Dispose();
                _messageLabel = null;
                _iconImageView?.Dispose();
                _iconImageView = null;
                _fadeTimer?.Dispose();
                _fadeTimer = null;
            }
            base.Dispose(disposing);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (theEvent == null) throw new ArgumentNullException(nameof(theEvent));
            // Any click inside the callout closes it (and every other open callout) through the
            // same notification as the timeout.
            NSNotificationCenter.DefaultCenter.PostNotificationName(Constants.ClosePopoverCalloutEvent, null);
        }
    }
}
