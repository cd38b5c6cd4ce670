/*
 * Builds a warning banner: a horizontal stack holding a warning icon and the view model's banner
 * string, laid out with Auto Layout against the banner's own edges. The text is read from
 * LseBannerString once during construction and is not refreshed afterwards.
 */
using System;
using AppKit;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.LseBanner;
using CoreGraphics;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
    public class LseBannerView : NSView
    {
        private NSTextField _textView;
        private NSImageView _imageView;
        private NSStackView _stackView;

        private readonly LseBannerViewModel _viewModel;

        /// <summary>
        /// Static, so one image instance is shared by every banner.
        /// </summary>
        private static readonly NSImage WarningIcon = NSImage.ImageNamed("warning-icon-white");

        public LseBannerView(LseBannerViewModel lseBannerViewModel)
        {
            if (lseBannerViewModel == null)
            {
                throw new ArgumentNullException(nameof(lseBannerViewModel));
            }

            _viewModel = lseBannerViewModel;
            Initialize();
            AddSubViews();
        }

        private void Initialize()
        {
            // The banner uses constraints instead of an autoresizing mask, so its container must
            // constrain its position and size.
            TranslatesAutoresizingMaskIntoConstraints = false;
            this.SetBackgroundColor(Theme.Colors.WarningSmallText.GetNSColor());
        }

        private void AddSubViews()
        {
            _stackView = new NSStackView()
            {
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Spacing = 9,
                Alignment = NSLayoutAttribute.CenterY,
                Identifier = "LseBanner_StackView"
            };

            // Resizes the shared static image, which affects every view showing it.
            WarningIcon.Size = new CGSize(14, 12);

            _imageView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = WarningIcon,
                Identifier = "LseBanner_Image"
            };

            _textView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Highlighted = false,
                Bezeled = false,
                Font = AppKit.NSFont.SystemFontOfSize(14),
                TextColor = UIExtensions.BackgroundColor,
                Alignment = NSTextAlignment.Center,
                AttributedStringValue = new NSAttributedString(_viewModel.LseBannerString),
                Identifier = "LseBanner_Text"
            };

            // Leading gravity keeps the icon followed by the text at the left side of the stack.
            _stackView.SetViews(new NSView[] { _imageView, _textView }, NSStackViewGravity.Leading);

            AddSubview(_stackView);
            // Insets the stack 18 points from the leading edge and centers it vertically; the text
            // is also centered, and the icon's top sits 6 points below the stack's top.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_stackView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this,
                    NSLayoutAttribute.Leading, 1, 18),
                NSLayoutConstraint.Create(_stackView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this,
                    NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_textView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this,
                    NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_imageView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _stackView,
                    NSLayoutAttribute.Top, 1, 6),
            });
        }
    }
}
