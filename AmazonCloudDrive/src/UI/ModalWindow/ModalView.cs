/*
 * Builds a fixed 480 by 450 point modal panel from an IModalViewModel. The panel is a rounded
 * container holding a centered image, a vertical stack of title, subtitle and hyperlink, a primary
 * button and a dismiss checkbox. The constructor calls CreateModal, which creates the three
 * interactive controls and stores them in fields, so the click observables and IsDismissChecked
 * work only once construction has finished. Callers subscribe to those observables and read the
 * checkbox state; the view itself takes no action on a click.
 */
using AppKit;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.ModalWindow;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.Utilities;
using System;
using System.Reactive;

namespace Amazon.CloudDrive.UI.ModalWindow
{
    public sealed class ModalView : NSView
    {
        /// <summary>
        /// Set only inside CreateModal. The public observables below read these fields, so they are
        /// non-null once the constructor returns.
        /// </summary>
        private NSButton _primaryButton;
        private DriveButton _hyperlinkButton;
        private NSButton _dismissCheckboxButton;
        
        public ModalView(IModalViewModel vm)
        {
            if (vm == null)
            {
                throw new ArgumentNullException(nameof(vm));
            }

            // The rounded container is pinned to all four edges, so it fills the 480 by 450 size
            // fixed by the last two constraints.
            var modal = this.CreateModal(vm);

            this.AddSubview(modal);

            this.AddConstraints(new[]
            {
                modal.SameTopAs(this),
                modal.SameLeadingAs(this),
                modal.SameTrailingAs(this),
                modal.SameBottomAs(this),
                this.WithWidth(480),
                this.WithHeight(450)
            });
        }

        public IObservable<Unit> PrimaryButtonClick => _primaryButton.AsObservable();
        public IObservable<Unit> HyperLinkButtonClick => _hyperlinkButton.AsObservable();
        public IObservable<Unit> DismissCheckboxClick => _dismissCheckboxButton.AsObservable();
        /// <summary>
        /// True only while the checkbox is in the On state; Off and mixed both read as false.
        /// </summary>
        public bool IsDismissChecked => _dismissCheckboxButton.State == NSCellStateValue.On;

        private NSView CreateModal(IModalViewModel vm)
        {
            // Identifiers are built from nameof(ModalView), which gives each control a distinct
            // name such as "ModalView_Primary_Button".
            var modalView = new RoundedNSView
            {
                WantsLayer = true,
                BackgroundColor = UIExtensions.BackgroundColor,
                CornerRadius = LayoutParams.FromLTRB(32),
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(ModalView)
            };

            // The image is taken from Images.Assets keyed by vm.ImageType and drawn centered
            // inside the 140 by 140 box set by the constraints below.
            var imageView = new NSImageView
            {
                Image = Images.Assets[vm.ImageType],
                ImageAlignment = NSImageAlignment.Center,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(ModalView) + "_Image"
            };

            var contentStack = new NSStackView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Alignment = NSLayoutAttribute.CenterX,
                Spacing = 16
            };

            var titleText = new NSTextField
            {
                StringValue = vm.Title,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bordered = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Alignment = NSTextAlignment.Center,
                Font = NSFont.FromFontName("Times-Bold", 24),
                TextColor = UIExtensions.PrimaryTextColor,
                Identifier = nameof(ModalView) + "_Title_Text"
            };

            var paragraphStyle = new NSMutableParagraphStyle()
            {
                LineSpacing = 4,
                Alignment = NSTextAlignment.Center,
            };
            var subTitleText = new NSTextField
            {
                AttributedStringValue = new NSAttributedString(vm.SubTitle, paragraphStyle: paragraphStyle),
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bordered = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Alignment = NSTextAlignment.Center,
                Font = NSFont.SystemFontOfSize(14),
                TextColor = UIExtensions.PrimaryTextColor,
                Identifier = nameof(ModalView) + "_SubTitle_Text"
            };

            _hyperlinkButton = DriveButton.HyperlinkButton(vm.HyperLinkTitle, 14);
            _hyperlinkButton.FontSize = 14;
            _hyperlinkButton.Identifier = nameof(ModalView) + "_Hyperlink_Text";
            _hyperlinkButton.TextUnderlineStyle = NSUnderlineStyle.Single;

            _primaryButton = new CapsuleButtonPrimary(null)
            {
                Title = vm.PrimaryButtonText,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(ModalView) + "_Primary_Button"
            };

            // SetButtonType(Switch) below turns this plain button into a checkbox whose State
            // flips between On and Off on each click; IsDismissChecked reads that State.
            _dismissCheckboxButton = new NSButton{ Title = vm.DismissButtonText };
            _dismissCheckboxButton.TranslatesAutoresizingMaskIntoConstraints = false;
            _dismissCheckboxButton.Font = NSFont.SystemFontOfSize(14);
            _dismissCheckboxButton.Identifier = nameof(ModalView) + "_DismissCheckbox_Button";
            _dismissCheckboxButton.SetButtonType(NSButtonType.Switch);

            // Only the title, subtitle and hyperlink go into the stack, 16 points apart and
            // centered horizontally. The image and both buttons are placed relative to the stack
            // instead.
            contentStack.SetViews(new NSView[] { titleText, subTitleText, _hyperlinkButton }, NSStackViewGravity.Top);

            modalView.AddSubview(imageView);
            modalView.AddSubview(contentStack);
            modalView.AddSubview(_primaryButton);
            modalView.AddSubview(_dismissCheckboxButton);

            // The layout hangs off the stack, which is centered vertically in the panel. The image
            // sits above it, the primary button 40 points below it and the checkbox 20 points
            // below the button. With the 480-point width, insets of 24 give the stack 432 points
            // and insets of 48 give the primary button 384 points.
            modalView.AddConstraints(new[]
            {
                imageView.WithWidth(140),
                imageView.WithHeight(140),
                imageView.CenteredHorizontally(modalView),
                imageView.Above(contentStack).Plus(-10),

                contentStack.CenteredHorizontally(modalView),
                contentStack.CenteredVertically(modalView),
                contentStack.SameLeadingAs(modalView).Plus(24),
                contentStack.SameTrailingAs(modalView).Plus(-24),

                _primaryButton.Below(contentStack).Plus(40),
                _primaryButton.WithHeight(50),
                _primaryButton.SameLeadingAs(modalView).Plus(48),
                _primaryButton.SameTrailingAs(modalView).Plus(-48),

                _dismissCheckboxButton.Below(_primaryButton).Plus(20),
                _dismissCheckboxButton.CenteredHorizontally(modalView)
            });


            return modalView;
        }
    }
}
