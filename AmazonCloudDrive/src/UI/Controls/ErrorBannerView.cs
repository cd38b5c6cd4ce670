/*
 * Builds a horizontal error strip on a tinted background: an error icon, a one-line message and a
 * hyperlink-style button, laid out left to right with Auto Layout and all centred vertically. The
 * constructor does all setup once through Initialize. After that, callers change only the message
 * text through ErrorMessage and handle clicks on ViewErrorsButton themselves. Dispose releases the
 * three subviews and clears every field, so members read afterwards find null references.
 */
using AppKit;
using Amazon.CloudDrive.Controls;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.Controls
{
    public class ErrorBannerView : NSView
    {
        NSTextField _errorBannerMessage;
        NSImageView _errorBannerImageView;
        /// <summary>
        /// Kept so Dispose can drop the reference; the constraints are added to this view once, in
        /// Initialize.
        /// </summary>
        NSLayoutConstraint[] _errorBannerConstraints;

        public ErrorBannerView()
        {
            Initialize();
        }

        public string ErrorMessage
        {
            get => _errorBannerMessage.StringValue;
            // The null check lets the setter be called after Dispose has cleared the field without
            // throwing; the text is then dropped.
            set
            {
                if (_errorBannerMessage != null)
                {
                    _errorBannerMessage.StringValue = value;
                }
            }
        }

        /// <summary>
        /// Exposed so owners can react to clicks, since the banner wires no action to it itself. It
        /// is null after Dispose.
        /// </summary>
        public DriveButton ViewErrorsButton { get; private set; }

        void Initialize()
        {
            this.SetBackgroundColor (Theme.Colors.Danger.GetNSColor(Theme.Transparency20));
            // Positioning is left to Auto Layout, both for this view and for each subview below,
            // since autoresizing masks are not turned into constraints.
            TranslatesAutoresizingMaskIntoConstraints = false;
            WantsLayer = true;

            _errorBannerImageView = new NSImageView
            {
                Image = Images.Assets[ImageType.ErrorCircleFilled],
                ImageAlignment = NSImageAlignment.Center,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_errorBannerImageView)
            };

            // A borderless, non-editable, non-selectable field that acts as a plain label; long
            // messages are shortened in the middle rather than wrapped.
            _errorBannerMessage = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_errorBannerMessage),
                BackgroundColor = NSColor.Clear,
                TextColor = UIExtensions.PrimaryTextColor,
                Bordered = false,
                Editable = false,
                Selectable = false,
                WantsLayer = true,
                Alignment = NSTextAlignment.Left,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                Font = NSFont.SystemFontOfSize(12)
            };

            ViewErrorsButton = DriveButton.HyperlinkButton(Strings.clouddrive_desktop_errorbannerview_showerrorwindow, 14);
            ViewErrorsButton.Identifier = nameof(ViewErrorsButton);

            // The subviews are added before the constraints below are created and added, because
            // each constraint relates them to this view or to each other.
            AddSubview(_errorBannerImageView);
            AddSubview(_errorBannerMessage);
            AddSubview(ViewErrorsButton);

            // Chain from the left: the icon sits 12 points in from the leading edge at a fixed
            // 21×21, the message starts 8 points after the icon and the button 4 points after the
            // message. Each is centred on the banner's vertical midline. Nothing pins the button's
            // trailing edge or the banner's height, so those depend on the container.
            _errorBannerConstraints = new NSLayoutConstraint[]
            {
                NSLayoutConstraint.Create(_errorBannerImageView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 12),
                NSLayoutConstraint.Create(_errorBannerImageView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_errorBannerImageView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 21),
                NSLayoutConstraint.Create(_errorBannerImageView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 21),

                NSLayoutConstraint.Create(_errorBannerMessage, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _errorBannerImageView, NSLayoutAttribute.Trailing, 1, 8),
                NSLayoutConstraint.Create(_errorBannerMessage, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),

                NSLayoutConstraint.Create(ViewErrorsButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _errorBannerMessage, NSLayoutAttribute.Trailing, 1, 4),
                NSLayoutConstraint.Create(ViewErrorsButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0)
            };

            AddConstraints(_errorBannerConstraints);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _errorBannerMessage?.Dispose();
                _errorBannerImageView?.Dispose();
                ViewErrorsButton?.Dispose();
            }

            // These fields are cleared whether or not disposing is true, so a finalizer pass also
            // drops the managed references.
            _errorBannerMessage = null;
            _errorBannerImageView = null;
            ViewErrorsButton = null;
            _errorBannerConstraints = null;

            base.Dispose(disposing);
        }
    }
}
