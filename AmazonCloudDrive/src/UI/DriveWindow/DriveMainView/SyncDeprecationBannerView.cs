/*
 * Builds a warning-colored banner with an icon, a bold header, an optional hyperlink button beside
 * the header, a wrapping description and a close button, all text coming from the view model. The
 * constructor rejects a null view model, then Initialize sets the background and AddSubViews
 * creates the views and Auto Layout constraints. ToggleHyperlink switches the title row between
 * the header alone and the header plus a newly created hyperlink button. The two observable
 * properties read the current buttons each time they are accessed, so a subscriber receives clicks
 * only from the button that existed when it subscribed.
 */
using System;
using System.Reactive;
using AppKit;
using CoreGraphics;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.SyncDeprecationBanner;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
    /// <summary>
    /// Displays the sync deprecation banner.
    /// </summary>
    public class SyncDeprecationBannerView : NSView
    {
        /// <summary>
        /// Supplies every displayed string, and the BannerTreatment value that decides whether the
        /// hyperlink is shown at construction.
        /// </summary>
        private readonly SyncDeprecationBannerViewModel _syncDeprecationBannerViewModel;
        private NSImageView _imageView;
        private NSStackView _containerStackView;
        private NSStackView _titleStackView;
        private NSTextField _headerTextView;
        /// <summary>
        /// Null whenever the hyperlink is disabled; each call that enables the hyperlink replaces
        /// it with a new instance.
        /// </summary>
        private DriveButton? _hyperlinkButton;
        private NSTextField _descriptionTextView;
        private CapsuleButton _closeButton;
        /// <summary>
        /// Static, so every banner instance shares these two image objects, and the sizes set in
        /// AddSubViews apply to all of them.
        /// </summary>
        private static readonly NSImage WarningIcon = Images.Assets[ImageType.WarningIconOrange];
        private static readonly NSImage CloseIcon = Images.Assets[ImageType.CloseCircleIcon];

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncDeprecationBannerView" /> class.
        /// </summary>
        /// <param name="syncDeprecationBannerViewModel">The sync deprecation banner view model.</param>
        public SyncDeprecationBannerView(SyncDeprecationBannerViewModel syncDeprecationBannerViewModel)
        {
            if (syncDeprecationBannerViewModel is null)
            {
                throw new ArgumentNullException(nameof(syncDeprecationBannerViewModel), "[NullGuard] syncDeprecationBannerViewModel is null.");
            }

            this._syncDeprecationBannerViewModel = syncDeprecationBannerViewModel;
            // Runs after the view model is stored because AddSubViews reads its strings and
            // BannerTreatment.
            this.Initialize();
            this.AddSubViews();
        }

        /// <summary>
        /// Gets the on close button clicked.
        /// </summary>
        /// <value>
        /// The on close button clicked.
        /// </value>
        [CanBeNull]
        public IObservable<Unit>? OnCloseButtonClicked => this._closeButton?.AsObservable();

        /// <summary>
        /// Gets the on hyperlink button clicked.
        /// </summary>
        /// <value>
        /// The on hyperlink button clicked.
        /// </value>
        [CanBeNull]
        public IObservable<Unit>? HyperLinkButtonClick => this._hyperlinkButton?.AsObservable();

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            this.TranslatesAutoresizingMaskIntoConstraints = false;
            // The text fields draw no background of their own, so this warning color combined with
            // Theme.Transparency20 shows behind all the content.
            this.SetBackgroundColor(UIExtensions.GetNSColor(Theme.Colors.Warning, Theme.Transparency20));
        }

        /// <summary>
        /// Adds the sub views.
        /// </summary>
        private void AddSubViews()
        {
            // Leading alignment keeps the title row and the description flush on the left instead
            // of centering the narrower one.
            this._containerStackView = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Alignment = NSLayoutAttribute.Leading,
                Identifier = "SyncDeprecationBanner_StackView"
            };

            // Sets the size on the shared static image, so every banner writes the same 24 by 24
            // value to one object.
            WarningIcon.Size = new CGSize(24, 24);

            this._imageView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = WarningIcon,
                Identifier = "SyncDeprecationBanner_Warning_Image"
            };

            CloseIcon.Size = new CGSize(24, 24);

            this._closeButton = new CapsuleButton
            {
                Image = CloseIcon,
                ImagePosition = NSCellImagePosition.ImageOnly,
                Identifier = "SyncDeprecationBanner_Close_Button"
            };

            this._headerTextView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Highlighted = false,
                Bezeled = false,
                Font = NSFont.BoldSystemFontOfSize(14),
                TextColor = UIExtensions.PrimaryTextColor,
                Alignment = NSTextAlignment.Center,
                StringValue = this._syncDeprecationBannerViewModel.SyncDeprecationBannerHeaderString,
                ToolTip = this._syncDeprecationBannerViewModel.SyncDeprecationBannerHeaderString,
                Identifier = "SyncDeprecationBanner_Header_Text"
            };

            // Top alignment keeps the hyperlink level with the header's first line, with 4 points
            // between them.
            this._titleStackView = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Alignment = NSLayoutAttribute.Top,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Spacing = 4,
                Identifier = "SyncDeprecationBanner_Description_StackView"
            };

            // Must run after _headerTextView and _titleStackView exist, because ToggleHyperlink
            // places the header into the title row. The hyperlink is shown only when
            // BannerTreatment equals the string "T2". BannerTreatment must not be null, since
            // Equals is called on it.
            this.ToggleHyperlink(this._syncDeprecationBannerViewModel.BannerTreatment.Equals("T2"));

            this._descriptionTextView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Highlighted = false,
                Bezeled = false,
                LineBreakMode = NSLineBreakMode.ByWordWrapping,
                Font = NSFont.SystemFontOfSize(14),
                TextColor = UIExtensions.PrimaryTextColor,
                Alignment = NSTextAlignment.Left,
                StringValue = this._syncDeprecationBannerViewModel.SyncDeprecationBannerDescriptionString,
                ToolTip = this._syncDeprecationBannerViewModel.SyncDeprecationBannerDescriptionString,
                Identifier = "SyncDeprecationBanner_Description_Text"
            };

            // Priority 250 lets the description give up horizontal width to the other constraints,
            // so with word wrapping it breaks onto more lines instead of pushing the close button
            // outward.
            this._descriptionTextView.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
            this._containerStackView.SetViews(new NSView[] { this._titleStackView, this._descriptionTextView }, NSStackViewGravity.Leading);

            this.AddSubview(this._imageView);
            this.AddSubview(this._containerStackView);
            this.AddSubview(this._closeButton);

            // The stack is centered with at least 8 points above and below it, so the banner is at
            // least the content height plus 16. Horizontally the icon sits 20 points in and the
            // text starts 16 points after it, so a 24 point icon puts the text 60 points from the
            // left edge. The close button stays at least 20 points right of the text and 20 points
            // from the trailing edge.
            this.AddConstraints(new[]
            {
                this._imageView.SameLeadingAs(this).Plus(20),
                this._imageView.CenteredVertically(this),
                this._titleStackView.SameLeadingAs(this._containerStackView),
                this._titleStackView.SameTrailingAs(this._containerStackView),
                this._containerStackView.SameTopAs(this).Plus(8).OrGreaterThan(),
                this._containerStackView.ToTheRightOf(this._imageView).Plus(16),
                this._containerStackView.CenteredVertically(this),
                this._containerStackView.SameBottomAs(this).Plus(-8).OrLessThan(),
                this._closeButton.ToTheRightOf(this._containerStackView).Plus(20).OrGreaterThan(),
                this._closeButton.SameTrailingAs(this).Plus(-20),
                this._closeButton.CenteredVertically(this)
            });
        }

        /// <summary>
        /// Toggles the hyperlink.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        public void ToggleHyperlink(bool enable)
        {
            if (enable)
            {
                // Creates a new 14 point button on every enabling call; a subscription taken
                // earlier from HyperLinkButtonClick stays attached to the previous button.
                this._hyperlinkButton = DriveButton.HyperlinkButton(this._syncDeprecationBannerViewModel.HyperlinkText, 14);
                // SetViews replaces the row's arranged views, so repeated calls never add the
                // header twice.
                this._titleStackView.SetViews(new NSView[] { this._headerTextView, this._hyperlinkButton }, NSStackViewGravity.Leading);
            }
            else
            {
                this._titleStackView.SetViews(new NSView[] { this._headerTextView }, NSStackViewGravity.Leading);
                // Clearing the field makes HyperLinkButtonClick return null until the hyperlink is
                // enabled again.
                this._hyperlinkButton = null;
            }
        }
    }
}
