/*
 * Builds the backup tab's empty-state panel: a welcome title, an illustration, two description
 * lines and a Get Started button, all laid out with Auto Layout constraints and centered in this
 * view. Initialize runs from the constructor, so every field is assigned before a caller can read
 * GetStarted. Button clicks are exposed as an observable for a controller to subscribe to, and the
 * view itself handles no events.
 */
using System;
using System.Reactive;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews
{
    public class EmptyStateView : NSView
    {
        private NSTextField? _welcomeText;
        private NSImageView? _image;
        private NSTextField? _messageOne;
        private NSTextField? _messageTwo;
        private NSButton? _getStartedButton;

        public EmptyStateView()
        {
            Initialize();
            Identifier = "EmptyStateView";
        }

        /// <summary>
        /// Expression-bodied, so every read calls AsObservable on the button again instead of
        /// returning a stored observable; it is null only if read before Initialize has assigned
        /// the button.
        /// </summary>
        public IObservable<Unit>? GetStarted => _getStartedButton?.AsObservable();

        private void Initialize()
        {
            // Lets the parent position this view with constraints instead of with its autoresizing
            // mask.
            TranslatesAutoresizingMaskIntoConstraints = false;

            _welcomeText = UIExtensions.NewTitle(Strings.clouddrive_desktop_hometab_emptystate_welcometitle, nameof(_welcomeText));
            _welcomeText.SetIdentifier("BackupView_EmptyState_WelcomeMessage");

            // ProportionallyDown shrinks the illustration to fit while keeping its aspect ratio,
            // and never enlarges it past its own size.
            _image = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
                Identifier = "BackupView_EmptyState_Image",
                ImageScaling = NSImageScale.ProportionallyDown,
                Image = NSImage.ImageNamed("hanging-pics-big-illo"),
            };

            _messageOne = UIExtensions.NewDescription(Strings.clouddrive_desktop_ftuewindow_welcomepage_message_one, nameof(_messageOne));
            _messageTwo = UIExtensions.NewDescription(Strings.clouddrive_desktop_ftuewindow_welcomepage_message_two, nameof(_messageTwo));
            _messageOne.SetIdentifier("BackupView_EmptyState_MessageOne");
            _messageTwo.SetIdentifier("BackupView_EmptyState_MessageTwo");

            _getStartedButton = DriveButton.PrimaryButton(Strings.clouddrive_desktop_onboarding_getstarted_button);
            _getStartedButton.SetIdentifier("BackupView_EmptyStateGetStarted_Button");
            _getStartedButton.TranslatesAutoresizingMaskIntoConstraints = false;

            // Subviews are added before the constraints below are applied, because a constraint
            // between two views needs both in the same view hierarchy.
            AddSubview(_welcomeText);
            AddSubview(_image);
            AddSubview(_messageOne);
            AddSubview(_messageTwo);
            AddSubview(_getStartedButton);

            // The image is pinned to offsets from both the top and the bottom of this view, so its
            // height follows the view's height. The two messages and the button hang below it in a
            // chain, each spaced 10 from the element above, and every element is centered
            // horizontally.
            var constraints = new NSLayoutConstraint[]
            {
                _welcomeText.CenteredHorizontally(this),
                _welcomeText.Above(_image).Plus(20),
                _image.CenteredHorizontally(this),
                _image.SameTopAs(this).Plus(40), //space from top of the page
                _image.SameBottomAs(this).Plus(-120),
                _messageOne.CenteredHorizontally(this),
                _messageOne.Below(_image).Plus(10),
                _messageTwo.CenteredHorizontally(this),
                _messageTwo.Below(_messageOne).Plus(10),
                _getStartedButton.CenteredHorizontally(this),
                _getStartedButton.Below(_messageTwo).Plus(10),
            };

            AddConstraints(constraints);
        }

        /// <summary>
        /// Releases the labels and the image only on explicit disposal; the base call runs on both
        /// the disposing and the finalizing paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _welcomeText?.Dispose();
                _image?.Dispose();
                _messageOne?.Dispose();
                _messageTwo?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
