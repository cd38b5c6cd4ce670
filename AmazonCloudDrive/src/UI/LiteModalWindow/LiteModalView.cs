/*
 * Builds a fixed 280 by 220 modal card from a lite modal view model: a rounded background holding
 * a centered vertical stack of image, title, hyperlink and primary button. The view model's fields
 * are read once at construction. The two button clicks are exposed as observables for a controller
 * to act on.
 */
using System;
using System.Reactive;

using AppKit;
using CoreGraphics;
using Foundation;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.Utilities;
using Amazon.CloudDrive.Services.LiteModalWindow;

using NullGuard;

namespace Amazon.CloudDrive.UI.LiteModalWindow
{
    public sealed class LiteModalView : NSView
    {
        /// <summary>
        /// Both buttons are created in CreateModal during construction, so the click observables
        /// are usable as soon as the constructor returns.
        /// </summary>
        private NSButton _primaryButton;
        private DriveButton _hyperlinkButton;

        public IObservable<Unit> PrimaryButtonClick => _primaryButton.AsObservable();
        public IObservable<Unit> HyperLinkButtonClick => _hyperlinkButton.AsObservable();

        public LiteModalView ([AllowNull] ILiteModalViewModel vm)
        {
            if (vm == null) throw new ArgumentNullException(nameof(vm));

            // The card fills this view, and this view's own width and height are fixed, so the
            // content is always 280 by 220.
            NSView modal = CreateModal(vm);
            AddSubview(modal);

            AddConstraints(new[] {
                modal.SameTopAs(this),
                modal.SameLeadingAs(this),
                modal.SameTrailingAs(this),
                modal.SameBottomAs(this),
                this.WithWidth(280f),
                this.WithHeight(220f),
            });
        }

        private NSView CreateModal(ILiteModalViewModel vm)
        {
            // Layer-backed so that its background color and rounded corners can be drawn.
            var modal = new RoundedNSView
            {
                WantsLayer = true,
                BackgroundColor = UIExtensions.BackgroundColor,
                CornerRadius = LayoutParams.FromLTRB(32f),
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "LiteModalView"
            };

            // The image is looked up in the asset table by the view model's ImageType and shown
            // centered in an 80 by 80 frame.
            var background = new NSImageView
            {
                Image = Images.Assets[vm.ImageType],
                ImageAlignment = NSImageAlignment.Center,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = $"{nameof(LiteModalView)}_Image"
            };

            // The stack centers each child horizontally with 16 points between them; the stack
            // itself is centered in the card rather than pinned to its edges.
            var stack = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Alignment = NSLayoutAttribute.CenterX,
                Spacing = 16
            };

            // A read-only, borderless, transparent label, so it reads as static text; fixed at 260
            // wide with centered alignment.
            NSTextField title = new NSTextField
            {
                StringValue = vm.Title,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bordered = false
            };
            title.TranslatesAutoresizingMaskIntoConstraints = false;
            title.Alignment = NSTextAlignment.Center;
            title.Font = NSFont.FromFontName("Times-Bold", 16);
            title.TextColor = UIExtensions.PrimaryTextColor;
            title.Identifier = $"{nameof(LiteModalView)}_Title_Text";

            _hyperlinkButton = DriveButton.HyperlinkButton(vm.HyperLinkTitle, 14);
            _hyperlinkButton.FontSize = 11f;
            _hyperlinkButton.Identifier = $"{nameof(LiteModalView)}_Hyperlink_Text";
            _hyperlinkButton.TextUnderlineStyle = NSUnderlineStyle.Single;

            _primaryButton = new CapsuleButtonPrimary
            {
                Title = vm.PrimaryButtonText,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = $"{nameof(LiteModalView)}_Primary_Button"
            };

            // The order here is the on-screen order from top to bottom: image, title, hyperlink,
            // button.
            stack.SetViews(new NSView[] { background, title, _hyperlinkButton, _primaryButton }, NSStackViewGravity.Center);
            modal.AddSubview(stack);

            // Only the image size, title width and button height are fixed; the stack's size
            // follows its content.
            modal.AddConstraints(new[] {
                background.WithWidth(80f),
                background.WithHeight(80f),

                title.WithWidth(260f),

                stack.CenteredHorizontally(modal),
                stack.CenteredVertically(modal),

                _primaryButton.WithHeight(30f)
            });

            return modal;
        }
    }
}
