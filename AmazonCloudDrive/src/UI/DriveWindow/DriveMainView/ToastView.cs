/*
 * Draws a small toast with rounded corners and a shadow, holding one line of text and, for the
 * BackupStartedToast type only, a 24 point icon to the left of the text. The type is fixed in the
 * constructor and decides both which subviews InternalAddSubviews creates and which constraint set
 * InternalAddConstraints applies. Callers change the text through either Refresh overload, and
 * Dispose releases the subviews and the shadow.
 */
using System;
using AppKit;
using CoreGraphics;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
    public class ToastView : NSView
    {
        /// <summary>
        /// Static image shared by all instances, used only when the type is BackupStartedToast.
        /// </summary>
        private static readonly NSImage BackupIcon = Images.Assets[ImageType.BackupWhite24];

        /// <summary>
        /// Kept so that Dispose can release the shadow object assigned to this view.
        /// </summary>
        private NSShadow _shadow;

        /// Prevent generating a default constructor.
        private ToastView()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ToastView"/> class.
        /// </summary>
        /// <param name="toastType"></param>
        public ToastView(ToastType toastType)
        {
            // Set before Initialize because both layout steps branch on it.
            this.ToastType = toastType;
            this.Initialize();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            this.TranslatesAutoresizingMaskIntoConstraints = false;
            this.SetBackgroundColor(UIExtensions.GetNSColor(Theme.Colors.Primary, 255));

            this.Layer.CornerRadius = 4;
            this.Shadow = this._shadow = new NSShadow
            {
                ShadowBlurRadius = 8,
                ShadowOffset = new CGSize(0, -12),
                ShadowColor = UIExtensions.DefaultShadowColor
            };

            // Subviews must exist before the constraints can reference them, so these two calls
            // cannot be swapped.
            this.InternalAddSubviews();
            this.InternalAddConstraints();
        }

        private void InternalAddSubviews()
        {
            // For any other type, IconView is never created and stays null.
            if (this.ToastType == ToastType.BackupStartedToast)
            {
                this.IconView = new NSImageView()
                {
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Identifier = "IconView",
                    Image = BackupIcon,
                    ImageScaling = NSImageScale.ProportionallyUpOrDown
                };

                this.AddSubview(this.IconView);
            }

            this.ToastTextView = new NSTextField()
            {
                Font = NSFont.SystemFontOfSize(12),
                Editable = false,
                Bordered = false,
                Selectable = false,
                DrawsBackground = false,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "ToastTextView",
                TextColor = UIExtensions.GetNSColor(Theme.Colors.Background, 255)
            };

            // Priority 1 makes the text the first thing to give up horizontal space, so a long
            // message is truncated in the middle rather than forcing the toast wider.
            this.ToastTextView.SetContentCompressionResistancePriority(1, NSLayoutConstraintOrientation.Horizontal);
            this.AddSubview(this.ToastTextView);
        }

        private void InternalAddConstraints()
        {
            if (this.ToastType == ToastType.BackupStartedToast)
            {
                // The icon is 24 by 24 and sits 6 points from the leading edge. The text starts 6
                // points after the icon and ends 6 points before the trailing edge, and both are
                // centered vertically.
                this.AddConstraints(new[]
                {
                    // BackupIcon
                    NSLayoutConstraint.Create(this.IconView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 24),
                    NSLayoutConstraint.Create(this.IconView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 24),
                    NSLayoutConstraint.Create(this.IconView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
                    NSLayoutConstraint.Create(this.IconView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 6),

                    // ToastTextView
                    NSLayoutConstraint.Create(this.ToastTextView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
                    NSLayoutConstraint.Create(this.ToastTextView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this.IconView, NSLayoutAttribute.Trailing, 1, 6),
                    NSLayoutConstraint.Create(this.ToastTextView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, -6)
                });
            }
            else
            {
                // Without an icon the text sits 16 points in and has no trailing constraint, so
                // its right edge is not tied to the toast.
                this.AddConstraints(new[]
                {
                    // ToastTextView
                    NSLayoutConstraint.Create(this.ToastTextView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 16),
                    NSLayoutConstraint.Create(this.ToastTextView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
                });
            }
        }

        public virtual void Refresh(string message, string prefix, bool withPrefix)
        {
            if (message is null)
            {
                throw new ArgumentNullException(nameof(message), "[NullGuard] message is null.");
            }

            if (prefix is null)
            {
                throw new ArgumentNullException(nameof(prefix), "[NullGuard] prefix is null.");
            }

            // The prefix acts as a format string with the message as argument {0}, so prefix
            // "Backing up {0}" and message "a.jpg" give "Backing up a.jpg". Both arguments are
            // checked for null even when withPrefix is false. A prefix containing another
            // placeholder such as {1} makes string.Format throw FormatException.
            this.ToastTextView.StringValue = withPrefix ? string.Format(prefix, message) : message;
        }

        public virtual void Refresh(string message)
        {
            if (message is null)
            {
                throw new ArgumentNullException(nameof(message), "[NullGuard] message is null.");
            }

            // Shows the message exactly as given, with no formatting applied.
            this.ToastTextView.StringValue = message;
        }

        [CanBeNull]
        public NSImageView? IconView { get; protected set; }

        public NSTextField ToastTextView { get; protected set; }

        public ToastType ToastType { get; private set; }

        protected override void Dispose(bool disposing)
        {
            // The subviews and the shadow are disposed only on explicit disposal, but the
            // properties below are cleared in both cases, so Refresh must not be called after
            // disposal.
            if (disposing)
            {
                this.IconView?.Dispose();
                this.ToastTextView?.Dispose();
                this._shadow?.Dispose();
            }

            this.IconView = null;
            this.ToastTextView = null;

            base.Dispose(disposing);
        }
    }
}
