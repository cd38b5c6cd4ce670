/*
 * Builds the fixed-size content of the auto-connect prompt and exposes the user's choices to its
 * controller. The constructor calls Initialize, which creates a vertical stack with the image,
 * header, two descriptions and a one-time-backup checkbox, then a footer with three buttons, and
 * finally pins everything with constraints. The checkbox's state is copied into IsOneTimeBackup,
 * and each footer button is offered as an observable that the controller subscribes to. Dispose
 * releases every created subview and clears the fields, so the observable properties should only
 * be subscribed before that point.
 */
using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using AppKit;
using CoreGraphics;
using Foundation;
using NullGuard;
using Strings = Amazon.CloudDrive.Resources.Strings;

namespace Amazon.CloudDrive.UI.AutoConnectWindow
{
    public class AutoConnectView : NSView
    {
        /// <summary>
        /// Supplies the device name shown in the header; it is read only while the labels are
        /// built.
        /// </summary>
        private readonly AutoConnectWindowViewModel _viewModel;
        [AllowNull]
        private NSStackView _viewContainer;
        [AllowNull]
        private NSImageView _image;
        [AllowNull]
        private NSTextField _labelAutoConnectHeader;
        [AllowNull]
        private NSTextField _labelAutoConnectBodyBackup;
        [AllowNull]
        private NSTextField _labelAutoConnectBodyKeepPhotosSafe;
        [AllowNull]
        private NSButton _checkboxOneTimeBackupSetting;
        [AllowNull]
        private DriveButton _buttonDoNotAskAgain;
        [AllowNull]
        private NSButton _buttonSkip;
        [AllowNull]
        private NSButton _buttonStart;
        [AllowNull]
        private NSView _viewFooter;

        /// <summary>
        /// The whole subview tree is built synchronously here, so the view is complete as soon as
        /// the constructor returns; a null view model throws before any view is created.
        /// </summary>
        public AutoConnectView(AutoConnectWindowViewModel viewModel)
        {
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            Initialize();
        }

        /// <summary>
        /// Stays false until the checkbox is activated and then follows its latest state, so a user
        /// who never touches the box gets false.
        /// </summary>
        public bool IsOneTimeBackup { get; private set; }

        /// <summary>
        /// Each access reads the current button field, so subscriptions must be made while the
        /// buttons exist, before Dispose sets them to null.
        /// </summary>
        public IObservable<System.Reactive.Unit> ButtonStart => _buttonStart.AsObservable();
        public IObservable<System.Reactive.Unit> ButtonSkip => _buttonSkip.AsObservable();
        public IObservable<System.Reactive.Unit> ButtonDoNotAskAgain => _buttonDoNotAskAgain.AsObservable();


        /// <summary>
        /// The order matters: CreateConstraints refers to the stack, the image, the footer and all
        /// three buttons, so both Add methods must have run first.
        /// </summary>
        private void Initialize()
        {
            this.SetBackgroundColor(NSColor.White);

            AddLogoAndDescriptions();

            AddFooterButtons();

            CreateConstraints();
        }

        private void AddLogoAndDescriptions()
        {
            // A spacing of 4 applies between every pair of arranged views except where
            // SetCustomSpacing overrides it further down.
            _viewContainer = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Spacing = 4
            };

            _image = new NSImageView
            {
                Image = NSImage.ImageNamed("import-from-usb"),
                ImageAlignment = NSImageAlignment.Center,
                ImageScaling = NSImageScale.ProportionallyUpOrDown,
                ImageFrameStyle = NSImageFrameStyle.None,
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            // The localized header is a format string whose placeholder receives the view model's
            // device name.
            _labelAutoConnectHeader = new NSTextField
            {
                StringValue = string.Format(Strings.clouddrive_desktop_autoconnectwindow_header, _viewModel.DeviceName),
                Editable = false,
                Selectable = true,
                Alignment = NSTextAlignment.Center,
                Bordered = false,
                DrawsBackground = false,
                TextColor = UIExtensions.PrimaryTextColor,
                Font = NSFont.FromFontName("Times-Bold", 24.0f),
                TranslatesAutoresizingMaskIntoConstraints = false,
            };

            _labelAutoConnectBodyBackup = UIExtensions.NewDescription(Strings.clouddrive_desktop_autoconnectwindow_bodybackup);
            _labelAutoConnectBodyKeepPhotosSafe = UIExtensions.NewDescription(Strings.clouddrive_desktop_autoconnectwindow_bodysafephotos);

            _checkboxOneTimeBackupSetting = new NSButton
            {
                Title = Strings.clouddrive_desktop_autoconnectwindow_onetimebackup,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Font = NSFont.SystemFontOfSize(12),
                Identifier = "_checkboxOneTimeBackupSetting"
            };

            _checkboxOneTimeBackupSetting.SetButtonType(NSButtonType.Switch);

            // Activated fires on the user's click, after the button has already toggled its state,
            // so the read below sees the new value.
            _checkboxOneTimeBackupSetting.Activated += (sender, e) =>
            {
                // Copies the checkbox's checked state.
                IsOneTimeBackup = _checkboxOneTimeBackupSetting.State == NSCellStateValue.On;
            };

            // The checkbox stands below the two descriptions.
            _viewContainer.SetViews(
                new NSView[]
                {
                    _image,
                    _labelAutoConnectHeader,
                    _labelAutoConnectBodyBackup,
                    _labelAutoConnectBodyKeepPhotosSafe,
                    _checkboxOneTimeBackupSetting,
                },
                NSStackViewGravity.Top
            );

            // Example: image to header is 32 points, header to first description 16, and the
            // remaining gaps (description to description, description to checkbox) keep the
            // default 4.
            _viewContainer.SetCustomSpacing(32, _image);
            _viewContainer.SetCustomSpacing(16, _labelAutoConnectHeader);

            AddSubview(_viewContainer);
        }

        private void AddFooterButtons()
        {
            // The footer is a separate background strip that holds the three buttons, placed in
            // CreateConstraints relative to this view.
            _viewFooter = new NSView { TranslatesAutoresizingMaskIntoConstraints = false, WantsLayer = true };
            _viewFooter.SetBackgroundColor(UIExtensions.BackgroundColor);

            _buttonDoNotAskAgain = DriveButton.HyperlinkButton(Strings.clouddrive_desktop_autoconnectwindow_dontaskagain, 14);
            _buttonSkip = DriveButton.SecondaryButton(Strings.clouddrive_desktop_skip);
            _buttonStart = DriveButton.PrimaryButton(Strings.clouddrive_desktop_start);

            _viewFooter.AddSubview(_buttonDoNotAskAgain);
            _viewFooter.AddSubview(_buttonSkip);
            _viewFooter.AddSubview(_buttonStart);

            AddSubview(_viewFooter);
        }

        /// <summary>
        /// All constraints are added to this view; the footer buttons are positioned only against
        /// the footer or each other, never against the stack.
        /// </summary>
        private void CreateConstraints()
        {
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(this, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 560),
                NSLayoutConstraint.Create(this, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 500),

                // Container
                NSLayoutConstraint.Create(_viewContainer, NSLayoutAttribute.Width, NSLayoutRelation.Equal, this, NSLayoutAttribute.Width, 1, 0),
                NSLayoutConstraint.Create(_viewContainer, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_viewContainer, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 24),

                // Logo
                NSLayoutConstraint.Create(_image, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 240),

                // Footer view
                NSLayoutConstraint.Create(_viewFooter, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 50),
                NSLayoutConstraint.Create(_viewFooter, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_viewFooter, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 24),
                NSLayoutConstraint.Create(_viewFooter, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, -24),
                NSLayoutConstraint.Create(_viewFooter, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, -24),
                NSLayoutConstraint.Create(_buttonDoNotAskAgain, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _viewFooter, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_buttonDoNotAskAgain, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _viewFooter, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_buttonStart, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _viewFooter, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_buttonStart, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _viewFooter, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_buttonSkip, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _buttonStart, NSLayoutAttribute.Leading, 1, -16),
                NSLayoutConstraint.Create(_buttonSkip, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _viewFooter, NSLayoutAttribute.CenterY, 1, 0)
            });
        }

        /// <summary>
        /// Because this hides rather than overrides the base Dispose, only calls made through an
        /// AutoConnectView reference run it; the controller holds the view by that type, so its
        /// call reaches this method.
        /// </summary>
        public new void Dispose()
        {
            // Children are disposed before the stack and the footer that contain them.
            _image?.Dispose();
            _labelAutoConnectHeader?.Dispose();
            _labelAutoConnectBodyBackup?.Dispose();
            _labelAutoConnectBodyKeepPhotosSafe?.Dispose();
            _checkboxOneTimeBackupSetting?.Dispose();
            _viewContainer?.Dispose();

            _buttonDoNotAskAgain?.Dispose();
            _buttonStart?.Dispose();
            _buttonSkip?.Dispose();
            _viewFooter?.Dispose();

            // Clearing the fields lets repeated calls skip the already-disposed views through the
            // null-conditional calls above.
            _image = null;
            _labelAutoConnectHeader = null;
            _labelAutoConnectBodyBackup = null;
            _labelAutoConnectBodyKeepPhotosSafe = null;
            _checkboxOneTimeBackupSetting = null;
            _viewContainer = null;

            _buttonDoNotAskAgain = null;
            _buttonStart = null;
            _buttonSkip = null;
            _viewFooter = null;
            base.Dispose();
        }
    }
}
