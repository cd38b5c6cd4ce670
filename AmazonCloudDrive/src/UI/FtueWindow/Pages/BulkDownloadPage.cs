/*
 * Shows the bulk-download page of the first-run window: a header, an illustration, two deprecation
 * messages and a learn-more link, stacked top to bottom and centered. Each construction records a
 * ScreenView metric. The page itself does nothing on clicks; it only exposes learn-more clicks as
 * an observable for the owner to handle.
 */
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using static Amazon.CloudDrive.UI.Utilities.ConstraintExtensions;
using Amazon.CloudDrive.UI.Controls;
using System;
using System.Reactive;
using Serilog.Events;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive.UI.FtueWindow.Pages
{
    public class BulkDownloadPage : NSView
    {
        private NSTextField _headerTextView;
        private NSImageView _downloadsPageImageView;
        private NSTextField _driveDeprecationMessageOneView;
        private NSTextField _driveDeprecationMessageTwoView;
        private DriveButton _learnMoreDriveDeprecationLink;

        /// <summary>
        /// Records the ScreenView metric once each time a page is built, whether or not it is ever
        /// shown.
        /// </summary>
        public BulkDownloadPage() : base()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            this.SetBackgroundColor(UIExtensions.BackgroundColor);
            AddSubviews();
            App.AddBusinessMetric(BusinessMetrics.ScreenView, 1, "FTUE", "BulkDownload");
        }
        private void AddSubviews()
        {
            _headerTextView = UIExtensions.NewTitle(
                Strings.clouddrive_desktop_ftuewindow_bulkdownload_header, "FtueView_BulkDownloadHeader_Text", 30);
            // Word wrapping lets a long localized header break across lines inside its fixed
            // 744-point width.
            _headerTextView.LineBreakMode = NSLineBreakMode.ByWordWrapping;

            _downloadsPageImageView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = Images.Assets[ImageType.FTUEBulkDownload],
                Identifier = "FtueBulkDownloadView_Tutorial_Image"
            };

            _driveDeprecationMessageOneView = UIExtensions.NewDescription(
                Strings.clouddrive_desktop_ftuewindow_bulkdownload_deprecation_message_one,
                "FtueView_DeprecationMessageOne_Text", 16, NSLineBreakMode.ByWordWrapping);

            _driveDeprecationMessageTwoView = UIExtensions.NewDescription(
                Strings.clouddrive_desktop_ftuewindow_bulkdownload_deprecation_message_two,
                "FtueView_DeprecationMessageTwo_Text", 16, NSLineBreakMode.ByWordWrapping);

            _learnMoreDriveDeprecationLink = DriveButton.HyperlinkButton(
                Strings.clouddrive_desktop_ftuewindow_bulkdownload_learn_more_about_amazon_drive, 15);
            _learnMoreDriveDeprecationLink.SetIdentifier("FtueView_LearnMoreDriveDeprecation_Link");


            AddSubview(_headerTextView);
            AddSubview(_downloadsPageImageView);
            AddSubview(_driveDeprecationMessageOneView);
            AddSubview(_driveDeprecationMessageTwoView);
            AddSubview(_learnMoreDriveDeprecationLink);

            // Vertical trace: the header starts 72 below the top and the 450 by 250 image sits 48
            // under it. The first message sits 24 under the image and the second 8 under the
            // first, and the link follows 24 lower. Both messages are 580 wide and every item is
            // centered horizontally.
            AddConstraints(
                _headerTextView.WithWidth(744),
                _headerTextView.CenteredHorizontally(this),
                _headerTextView.SameTopAs(this).Plus(72),

                _downloadsPageImageView.Below(_headerTextView).Plus(48),
                _downloadsPageImageView.CenteredHorizontally(this),
                _downloadsPageImageView.WithHeight(250),
                _downloadsPageImageView.WithWidth(450),

                _driveDeprecationMessageOneView.Below(_downloadsPageImageView).Plus(24),
                _driveDeprecationMessageOneView.CenteredHorizontally(this),
                _driveDeprecationMessageOneView.WithWidth(580),


                _driveDeprecationMessageTwoView.Below(_driveDeprecationMessageOneView).Plus(8),
                _driveDeprecationMessageTwoView.CenteredHorizontally(this),
                _driveDeprecationMessageTwoView.WithWidth(580),

                _learnMoreDriveDeprecationLink.Below(_driveDeprecationMessageTwoView).Plus(24),
                _learnMoreDriveDeprecationLink.CenteredHorizontally(this)
                );
        }

        /// <summary>
        /// Returns null once Dispose has cleared the link field, instead of throwing.
        /// </summary>
        public IObservable<Unit> OnLearnMoreClicked => _learnMoreDriveDeprecationLink?.AsObservable();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _downloadsPageImageView?.Dispose();
                _headerTextView?.Dispose();
                _driveDeprecationMessageOneView?.Dispose();
                _driveDeprecationMessageTwoView?.Dispose();
                _learnMoreDriveDeprecationLink?.Dispose();
            }
            // Fields are set to null on both dispose paths, so later access through
            // OnLearnMoreClicked returns null.
            _downloadsPageImageView = null;
            _headerTextView = null;
            _driveDeprecationMessageOneView = null;
            _driveDeprecationMessageTwoView = null;
            _learnMoreDriveDeprecationLink = null;

            base.Dispose(disposing);
        }
    }
}
