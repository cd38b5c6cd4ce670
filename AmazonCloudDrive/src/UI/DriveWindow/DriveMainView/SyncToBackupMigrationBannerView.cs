/*
 * Builds an informational banner made of a bold header above two rows, each pairing wrapping text
 * with a hyperlink button: a deprecation notice with a learn-more link, and a migration notice
 * with a link the code names as opening a dialog. All strings come from the view model passed to
 * the constructor. The constructor rejects null, stores the model, and then calls Initialize for
 * the background and AddSubViews to build the stacks and constraints. Both buttons are created
 * once during construction, so both click observables are available as soon as the view exists and
 * always refer to those same buttons.
 */
using System;
using System.Reactive;
using AppKit;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.SyncToBackupMigrationBanner;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
    /// <summary>
    /// Displays the sync to backup migration banner.
    /// </summary>
    public class SyncToBackupMigrationBannerView : NSView
    {
        private NSTextField _headerTextView;
        private NSTextField _deprecationTextView;
        private NSTextField _migrationTextView;
        private NSStackView _bannerContainer;
        private NSStackView _deprecationTextContainer;
        private NSStackView _migrationTextContainer;
        /// <summary>
        /// Assigned once in AddSubViews and not reassigned, so OnLearnMoreLinkClicked always wraps
        /// this one button.
        /// </summary>
        private DriveButton? _learnMoreButton;
        private DriveButton? _openDialogDriveButton;
        /// <summary>
        /// Read only during AddSubViews, where it supplies every string shown in the banner.
        /// </summary>
        private readonly SyncToBackupMigrationBannerViewModel _syncToBackupMigrationBannerViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncToBackupMigrationBannerView" /> class.
        /// </summary>
        /// <param name="syncToBackupMigrationBannerViewModel">viewmodel</param>
        /// <exception cref="ArgumentNullException">
        /// syncToBackupMigrationBannerViewModel is null.
        /// </exception>
        public SyncToBackupMigrationBannerView(SyncToBackupMigrationBannerViewModel syncToBackupMigrationBannerViewModel)
        {
            if (syncToBackupMigrationBannerViewModel is null)
            {
                throw new ArgumentNullException(nameof(syncToBackupMigrationBannerViewModel), "[NullGuard] syncToBackupMigrationBannerViewModel is null.");
            }

            this._syncToBackupMigrationBannerViewModel = syncToBackupMigrationBannerViewModel;

            // Initialize sets this view's layout flag and background before any children exist;
            // AddSubViews depends on the view model assigned above.
            this.Initialize();
            this.AddSubViews();
        }

        /// <summary>
        /// Gets an observable that fires when the user clicks
        /// on the learn more link.
        /// </summary>
        public IObservable<Unit>? OnLearnMoreLinkClicked => this._learnMoreButton?.AsObservable();

        /// <summary>
        /// Gets an observable that fires when the user clicks
        /// on the dialog-starter button.
        /// </summary>
        public IObservable<Unit>? OnOpenDialogClicked => this._openDialogDriveButton?.AsObservable();

        /// <summary>
        /// Initialize the children.
        /// </summary>
        private void AddSubViews()
        {
            // One value serves as the vertical gap between the header and the two rows, and as the
            // horizontal gap between each text and its link.
            const float spacingTextWithLinks = 5.0f;

            // Left alignment keeps the header and both rows flush with the left edge instead of
            // centering them within the vertical stack.
            this._bannerContainer = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Spacing = spacingTextWithLinks,
                Alignment = NSLayoutAttribute.Left,
                Identifier = "SyncToBackupMigrationBanner_BannerView"
            };

            // Top alignment keeps the link level with the first line of text when the text wraps
            // onto several lines.
            this._deprecationTextContainer = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Spacing = spacingTextWithLinks,
                Alignment = NSLayoutAttribute.Top,
                Identifier = "SyncToBackupMigrationBanner_DeprecationView"
            };

            this._migrationTextContainer = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Spacing = spacingTextWithLinks,
                Alignment = NSLayoutAttribute.Top,
                Identifier = "SyncToBackupMigrationBanner_MigrationView"
            };

            // Both links use 14 point text to match the 14 point fonts of the text fields.
            this._learnMoreButton = DriveButton.HyperlinkButton(this._syncToBackupMigrationBannerViewModel.LearnMoreLinkString, 14);
            this._learnMoreButton.SetIdentifier("MainViewSyncToBackupMigrationBanner_FAQ_Link");

            this._openDialogDriveButton = DriveButton.HyperlinkButton(this._syncToBackupMigrationBannerViewModel.SyncToBackupMigrationBannerLinkString, 14);
            this._openDialogDriveButton.SetIdentifier("MainViewSyncToBackupMigrationBanner_OpenDialog_CTA");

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
                Alignment = NSTextAlignment.Natural,
                StringValue = this._syncToBackupMigrationBannerViewModel.SyncToBackupMigrationBannerHeaderString,
                ToolTip = this._syncToBackupMigrationBannerViewModel.SyncToBackupMigrationBannerHeaderString,
                Identifier = "SyncToBackupMigrationBanner_Header_Text"
            };

            this._deprecationTextView = new NSTextField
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
                Alignment = NSTextAlignment.Natural,
                StringValue = this._syncToBackupMigrationBannerViewModel.SyncToBackupMigrationBannerDeprecationDescriptionString,
                ToolTip = this._syncToBackupMigrationBannerViewModel.SyncToBackupMigrationBannerDeprecationDescriptionString,
                Identifier = "SyncToBackupMigrationBanner_Deprecation_Text"
            };

            // Priority 250 lets the text give way horizontally, so it wraps and the link beside it
            // stays inside the trailing bound.
            this._deprecationTextView.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);

            this._migrationTextView = new NSTextField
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
                Alignment = NSTextAlignment.Natural,
                StringValue = this._syncToBackupMigrationBannerViewModel.SyncToBackupMigrationBannerMigrationDescriptionString,
                ToolTip = this._syncToBackupMigrationBannerViewModel.SyncToBackupMigrationBannerMigrationDescriptionString,
                Identifier = "SyncToBackupMigrationBanner_Migration_Text"
            };

            // Uses the same low horizontal resistance as the deprecation text, so both rows wrap
            // in the same way.
            this._migrationTextView.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);

            // Text comes before the link in each row, so the link follows the sentence; SetViews
            // replaces any arranged views already present.
            this._deprecationTextContainer.SetViews(new NSView[] { this._deprecationTextView, this._learnMoreButton }, NSStackViewGravity.Leading);
            this._migrationTextContainer.SetViews(new NSView[] { this._migrationTextView, this._openDialogDriveButton }, NSStackViewGravity.Leading);
            // The header sits on top, followed by the deprecation row and then the migration row.
            this._bannerContainer.SetViews(new NSView[] { this._headerTextView, this._deprecationTextContainer, this._migrationTextContainer }, NSStackViewGravity.Leading);

            // The container must be a subview before the constraints below can relate it to this
            // view. It is centered vertically with at least 4 points above and below, so a 60
            // point stack needs a banner at least 68 points tall.
            this.AddSubview(this._bannerContainer);

            // The leading edge is pinned and the trailing edge is bounded, so the text wraps
            // within the width of this view.
            this.AddConstraints(new[]
            {
                this._bannerContainer.SameLeadingAs(this).Plus(20),
                this._bannerContainer.SameTopAs(this).Plus(4).OrGreaterThan(),
                this._bannerContainer.CenteredVertically(this),
                this._bannerContainer.SameBottomAs(this).Plus(-4).OrLessThan(),
                this._bannerContainer.SameTrailingAs(this).Plus(-20).OrLessThan(),
            });
        }

        /// <summary>
        /// Intializes this instance.
        /// </summary>
        private void Initialize()
        {
            this.TranslatesAutoresizingMaskIntoConstraints = false;
            // Passes 255 where the deprecation banner passes Theme.Transparency20. The text fields
            // draw no background, so this color fills the whole banner.
            this.SetBackgroundColor(UIExtensions.GetNSColor(Theme.Colors.InfoBannerBlue, 255));
        }
    }
}
