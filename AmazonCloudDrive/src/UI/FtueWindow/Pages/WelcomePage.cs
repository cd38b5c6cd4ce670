/*
 * Builds the welcome page of the first-run window: a header title, a large illustration, two
 * word-wrapped description lines and a learn-more hyperlink button, each centred horizontally at a
 * fixed vertical offset. Creating the page records a screen-view business metric. The link's
 * clicks are exposed as an observable, and the page attaches no click handler of its own. Dispose
 * releases the icon and the message fields only.
 */
using System;
using System.Reactive;
using AppKit;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Utilities;
using Foundation;

namespace Amazon.CloudDrive.UI.FtueWindow.Pages
{
    public class WelcomePage : NSView
    {
        private NSView _headerView;
        private NSTextField _headerTextView;
        private NSImageView _welcomePageIconView;
        private NSTextField _welcomePageMessageOneView;
        private NSTextField _welcomePageMessageTwoView;
        private DriveButton _learnMoreLink;

        public WelcomePage()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            this.SetBackgroundColor(UIExtensions.BackgroundColor);

            AddSubviews();

            // Recorded in the constructor, so each WelcomePage instance adds one ScreenView with
            // count 1 under FTUE and Welcome.
            App.AddBusinessMetric(BusinessMetrics.ScreenView, 1, "FTUE", "Welcome", null);
        }

        private void AddSubviews()
        {
            // The header is a full-width band that holds the title, so the title can be centred
            // inside the band instead of against the whole page.
            _headerView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_headerView)
            };

            // Each Identifier comes from nameof, so every view's identifier matches its field
            // name.
            _headerTextView = UIExtensions.NewTitle(Strings.clouddrive_desktop_ftuewindow_welcomepage_header, nameof(_headerTextView));

            _welcomePageIconView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = Images.Assets[ImageType.FTUEWelcome],
                Identifier = nameof(_welcomePageIconView),
            };

            _welcomePageMessageOneView = UIExtensions.NewDescription(Strings.clouddrive_desktop_ftuewindow_welcomepage_message_one, nameof(_welcomePageMessageOneView),
                lineBreakMode: NSLineBreakMode.ByWordWrapping);

            _welcomePageMessageTwoView = UIExtensions.NewDescription(Strings.clouddrive_desktop_ftuewindow_welcomepage_message_two, nameof(_welcomePageMessageTwoView),
                lineBreakMode: NSLineBreakMode.ByWordWrapping);

            _learnMoreLink = DriveButton.HyperlinkButton(Strings.clouddrive_desktop_ftuewindow_welcomepage_learnmore);
            _learnMoreLink.Identifier = nameof(_learnMoreLink);

            // Every view is placed in this page's hierarchy before the constraints below are
            // added, because constraints can only relate views that share a hierarchy.
            _headerView.AddSubview(_headerTextView);
            AddSubview(_headerView);
            AddSubview(_welcomePageIconView);
            AddSubview(_welcomePageMessageOneView);
            AddSubview(_welcomePageMessageTwoView);
            AddSubview(_learnMoreLink);

            // Working down from the top: the header spans 64 to 102 points and the icon spans 118
            // to 394. Message one starts 4 points below the icon at 398, message two sits 8 points
            // below message one, and the link's bottom is 56 points below message two's bottom.
            AddConstraints(
                _headerView.SameTopAs(this).Plus(64),
                _headerView.SameLeadingAs(this),
                _headerView.SameTrailingAs(this),
                _headerView.WithHeight(38),

                _headerTextView.CenteredHorizontally(_headerView),
                _headerTextView.CenteredVertically(_headerView),

                _welcomePageIconView.SameTopAs(this).Plus(118),
                _welcomePageIconView.CenteredHorizontally(this),
                _welcomePageIconView.WithHeight(276),
                _welcomePageIconView.WithWidth(522),

                _welcomePageMessageOneView.Below(_welcomePageIconView).Plus(4),
                _welcomePageMessageOneView.CenteredHorizontally(this),

                _welcomePageMessageTwoView.Below(_welcomePageMessageOneView).Plus(8),
                _welcomePageMessageTwoView.CenteredHorizontally(this),

                _learnMoreLink.SameBottomAs(_welcomePageMessageTwoView).Plus(56),
                _learnMoreLink.CenteredHorizontally(this)
            );
        }

        /// <summary>
        /// Each access calls AsObservable on the link button; subscribers decide what learn-more
        /// does.
        /// </summary>
        public IObservable<Unit> OnLearnMoreClicked
        {
            get { return _learnMoreLink?.AsObservable();}
        }

        /// <summary>
        /// Only the icon and the two message fields are disposed and nulled; _learnMoreLink keeps
        /// its reference, so OnLearnMoreClicked still returns an observable afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _welcomePageMessageOneView?.Dispose();
                _welcomePageMessageTwoView?.Dispose();
                _welcomePageIconView?.Dispose();
            }

            _welcomePageIconView = null;
            _welcomePageMessageOneView = null;
            _welcomePageMessageTwoView = null;

            base.Dispose(disposing);
        }
    }
}
