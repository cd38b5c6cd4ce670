using System;
using System.Reactive;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.Utilities;
using AppKit;

namespace Amazon.CloudDrive.UI.AboutWindow
{
    /// <summary>
    /// AppKit view for the about window. Layout is fixed at 572 points high and at most 900 wide;
    /// controls stay hidden inside it and are exposed only as observables and enable/spinner
    /// methods.
    /// </summary>
    public class AboutView : NSView
    {
        private AboutViewModel _viewModel;

        private NSImageView _logo;
        /// <summary>
        /// Bordered box holding the version and serial labels as its own subviews, not as direct
        /// subviews of this view.
        /// </summary>
        private NSView _versionView;
        private NSTextField _versionLabel;

        private NSTextField _deviceSerialNumberLabel;
        /// <summary>
        /// Hyperlink-styled buttons placed in _centerLinksView; each one feeds one of the link
        /// observables below.
        /// </summary>
        private DriveButton _termsOfUseLink;
        private DriveButton _privacyNoticeLink;
        private DriveButton _thirdPartyLicenesLink;

        private NSTextField _copyrightLabel;

        private NSBox _divider;
        /// <summary>
        /// Horizontal stack holding the three links in the order terms, privacy, third-party.
        /// </summary>
        private NSStackView _centerLinksView;

        private NSTextField _sendLogsText;
        private CapsuleButton _sendLogsButton;
        private CapsuleButton _closeButton;

        /// <summary>
        /// Placed 10 points left of the send-logs button; it animates only through ToggleSpinner.
        /// </summary>
        private ColoredProgressIndicator _sendLogsSpinner;

        /// <summary>
        /// Each property calls AsObservable on the button every time it is read, so subscribers
        /// attach through that call and not through a stored field.
        /// </summary>
        public IObservable<Unit> CloseButton => _closeButton.AsObservable();
        public IObservable<Unit> TermsOfUseLink => _termsOfUseLink.AsObservable();
        public IObservable<Unit> PrivacyNoticeLink => _privacyNoticeLink.AsObservable();
        public IObservable<Unit> ThirdPartyLicenesLink => _thirdPartyLicenesLink.AsObservable();
        public IObservable<Unit> SendLogsButton => _sendLogsButton.AsObservable();

        public AboutView(AboutViewModel viewModel)
        {
            // The check runs before any view is built, so a null model fails here rather than
            // later in CreateAndAddViews, where AppInfo is read.
            if (viewModel == null)
                throw new ArgumentNullException(nameof(viewModel), "[NullGuard] viewModel is null.");

            _viewModel = viewModel;
            Initialize();
        }

        private void Initialize()
        {
            // Auto Layout sizes this view, so autoresizing masks are switched off. The layer backs
            // the subviews' layer styling.
            WantsLayer = true;
            TranslatesAutoresizingMaskIntoConstraints = false;
            // Creation must come first, since every constraint in CreateConstraints refers to
            // these subviews and needs them added already.
            CreateAndAddViews();
            CreateConstraints();
        }

        /// <summary>
        /// Enabling only flips the button state. The spinner is controlled separately via
        /// ToggleSpinner.
        /// </summary>
        public void EnableSendLogs() => _sendLogsButton.Enabled = true;

        public void DisableSendLogs() => _sendLogsButton.Enabled = false;

        #region PRIVATE INITIALIZATION METHODS

        private void CreateAndAddViews()
        {
            //Top
            _logo = new NSImageView
            {
                Image = Images.Assets[ImageType.AmazonPhotosLogo],
                ImageAlignment = NSImageAlignment.Center,
                ImageFrameStyle = NSImageFrameStyle.None,
                TranslatesAutoresizingMaskIntoConstraints = false
            };
            
            // The version text fills a localized format string with AppInfo.Version; the label is
            // selectable but not editable, so users can copy it and cannot change it.
            _versionLabel = new NSTextField
            {
                StringValue = string.Format(Strings.clouddrive_desktop_aboutwindow_versionformat, _viewModel.AppInfo.Version),
                Editable = false,
                Selectable = true,
                Alignment = NSTextAlignment.Center,
                Bordered = false,
                DrawsBackground = false,
                TextColor = UIExtensions.PrimaryTextColor,
                Font = NSFont.SystemFontOfSize(15f),
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "AboutView_Version_Text"
            };

            // Built the same way as the version label, filling its format string with
            // AppInfo.DeviceSerialId.
            _deviceSerialNumberLabel = new NSTextField
            {
                StringValue = string.Format(Strings.clouddrive_desktop_aboutwindow_deviceSerialNumberformat, _viewModel.AppInfo.DeviceSerialId),
                Editable = false,
                Selectable = true,
                Alignment = NSTextAlignment.Center,
                Bordered = false,
                DrawsBackground = false,
                TextColor = UIExtensions.PrimaryTextColor,
                Font = NSFont.SystemFontOfSize(15f),
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "AboutView_DeviceSerialNumber_Text"
            };

            _versionView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true,
            };
            // The background colour goes through the SetBackgroundColor helper, outside the null
            // check that guards only the border and corner styling.
            _versionView.SetBackgroundColor(Theme.Colors.Secondary5.GetNSColor());
            // Layer can still be null right after WantsLayer is set, so the border and corner
            // styling is skipped in that case rather than throwing.
            if (_versionView.Layer != null)
            {
                _versionView.Layer.BorderColor = Theme.Colors.Secondary3.GetNSColor().CGColor;
                _versionView.Layer.BorderWidth = 1f;
                _versionView.Layer.CornerRadius = 4f;
            }

            // Prompt shown above the send-logs button; CreateConstraints fixes its height at 18
            // points and insets it 30 points from each side.
            _sendLogsText = UIExtensions.NewDescription(
                text: Strings.clouddrive_desktop_send_logs_tooltip,
                fontSize: 14,
                lineBreakMode: NSLineBreakMode.ByWordWrapping);
            // Held in a CapsuleButton field but built with the secondary style; the close button
            // below uses the tertiary style.
            _sendLogsButton = new CapsuleButtonSecondary(Strings.clouddrive_desktop_send_logs_button_text);
            _sendLogsButton.SetIdentifier("AboutView_SendLogs_Button");

            _sendLogsSpinner = new ColoredProgressIndicator();
            _sendLogsSpinner.SetColor(UIExtensions.PrimaryTextColor);

            _termsOfUseLink = DriveButton.HyperlinkButton(Strings.clouddrive_desktop_aboutwindow_termsofuse, 14);
            _termsOfUseLink.SetIdentifier("AboutView_TermsOfUse_Button");
            _thirdPartyLicenesLink = DriveButton.HyperlinkButton(Strings.clouddrive_desktop_aboutwindow_thirdpartylicenses, 14);
            _thirdPartyLicenesLink.SetIdentifier("AboutView_ThirdPartyLicense_Button");
            _privacyNoticeLink = DriveButton.HyperlinkButton(Strings.clouddrive_desktop_aboutwindow_privacynotice, 14);
            _privacyNoticeLink.SetIdentifier("AboutView_PrivacyNotice_Button");
            // Only the orientation is set here; the views and the equal-spacing distribution are
            // set once the link buttons have been added below.
            _centerLinksView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal
            };

            //Bottom
            _copyrightLabel = UIExtensions.NewDescription(
                text: _viewModel.CopyrightNotice,
                fontSize: 14,
                lineBreakMode: NSLineBreakMode.ByWordWrapping);
            _divider = UIExtensions.NewDivider();


            _closeButton = new CapsuleButtonTertiary()
            {
                Title = Strings.clouddrive_desktop_about_close,
                Identifier = "AboutView_Close_Button"
            };



            // The order of AddSubview calls decides only which sibling draws over another; all
            // positions come from the constraints.
            AddSubview(_logo);

            // Labels go into the version box before the box is added, so constraints tying them to
            // the box share a common ancestor.
            _versionView.AddSubview(_versionLabel);
            _versionView.AddSubview(_deviceSerialNumberLabel);
            AddSubview(_versionView);
            AddSubview(_sendLogsText);
            AddSubview(_sendLogsButton);
            AddSubview(_sendLogsSpinner);

            // The three links go into the centre gravity area in this order, and EqualSpacing then
            // spreads them across a stack whose width is tied to the 30-point insets.
            _centerLinksView.SetViews(
            [
                _termsOfUseLink,
                _privacyNoticeLink,
                _thirdPartyLicenesLink
            ], NSStackViewGravity.Center);
            _centerLinksView.Distribution = NSStackViewDistribution.EqualSpacing;
            AddSubview(_centerLinksView);
            AddSubview(_copyrightLabel);

            AddSubview(_divider);

            AddSubview(_closeButton);

        }

        /// <summary>
        /// Horizontal insets are 30 points for the content rows, 24 for the divider and 40 for the
        /// close button's trailing edge; at the maximum width of 900, the version box spans 840
        /// points. The box is fixed at 68 points high, and its padding of 10 above, 4 between and
        /// 10 below the labels leaves 44 points for the two labels. The send-logs button is centred
        /// and may size itself freely, but it stays at least 30 points inside each edge. The
        /// 15-by-15 spinner follows the button's left edge.
        /// </summary>
        private void CreateConstraints()
        {
            AddConstraints(new[]
            {
                //window
                this.WithWidth(900f).OrLessThan(), //window is 572x900
                this.WithHeight(572f),

                //LAYOUT FROM TOP TO BOTTOM OF APP
                //_logo
                _logo.SameTopAs(this).Plus(68f),
                _logo.WithWidth(200f),
                _logo.WithHeight(38f),
                _logo.CenteredHorizontally(this),

                //_versionView
                _versionView.SameTopAs(this).Plus(165f),
                _versionView.CenteredHorizontally(this),

                _versionView.SameLeadingAs(this).Plus(30f),
                _versionView.SameTrailingAs(this).Plus(-30f),
                
                _versionView.WithHeight(68f),

                _versionLabel.SameTopAs(_versionView).Plus(10f),
                _versionLabel.CenteredHorizontally(_versionView),

                _deviceSerialNumberLabel.Below(_versionLabel).Plus(4f),
                _deviceSerialNumberLabel.CenteredHorizontally(_versionView),
                _versionView.SameBottomAs(_deviceSerialNumberLabel).Plus(10f),

                // Send Logs
                _sendLogsText.Below(_versionView).Plus(24f),
                _sendLogsText.CenteredHorizontally(this),
                _sendLogsText.SameLeadingAs(this).Plus(30f),
                _sendLogsText.SameTrailingAs(this).Plus(-30f),
                _sendLogsText.WithHeight(18f),

                _sendLogsButton.Below(_sendLogsText).Plus(16f),
                _sendLogsButton.CenteredHorizontally(this),
                _sendLogsButton.SameLeadingAs(this).Plus(30).OrGreaterThan(),
                _sendLogsButton.SameTrailingAs(this).Plus(-30).OrLessThan(),

                _sendLogsSpinner.CenteredVertically(_sendLogsButton),
                _sendLogsSpinner.ToTheLeftOf(_sendLogsButton).Plus(-10f),
                _sendLogsSpinner.WithHeight(15f),
                _sendLogsSpinner.WithWidth(15f),

                //_link buttons
                _centerLinksView.SameHeightAs(_privacyNoticeLink),
                _centerLinksView.SameLeadingAs(this).Plus(30f),
                _centerLinksView.SameTrailingAs(this).Plus(-30f),
                _centerLinksView.SameBottomAs(this).Plus(-144f),

                _copyrightLabel.SameBottomAs(this).Plus(-112f),
                _copyrightLabel.CenteredHorizontally(this),

                _divider.WithHeight(1),
                _divider.SameLeadingAs(this).Plus(24f),
                _divider.SameTrailingAs(this).Plus(-24f),
                _divider.SameBottomAs(this).Plus(-72f),

                _closeButton.SameBottomAs(this).Plus(-24f),
                _closeButton.SameTrailingAs(this).Plus(-40f)
            });
        }
        #endregion


        /// <summary>
        /// Toggle a spinning widget
        /// </summary>
        /// <param name="enable"> enable/disable spinner widget</param>
        public void ToggleSpinner(bool enable)
        {
            // Passing null as the sender to the animation calls is enough here.
            if (enable)
            {
                // Only the animation starts and stops; nothing here changes the spinner's Hidden
                // state.
                _sendLogsSpinner.StartAnimation(null);
            }
            else
            {
                _sendLogsSpinner.StopAnimation(null);
            }
        }
        #region IDispose
        /// <summary>
        /// Every subview is disposed and its field set to null before the base view is disposed.
        /// After this call, the observable properties and EnableSendLogs, DisableSendLogs and
        /// ToggleSpinner dereference null fields and throw.
        /// </summary>
        public void Dispose()
        {
            // Subviews are disposed first, with the labels disposed before the box that contains
            // them. The fields are cleared afterwards, so a second call finds them null and skips
            // each Dispose.
            _logo?.Dispose();
            _versionLabel?.Dispose();
            _deviceSerialNumberLabel?.Dispose();
            _versionView?.Dispose();
            _sendLogsText?.Dispose();
            _sendLogsButton?.Dispose();
            _sendLogsSpinner?.Dispose();
            _termsOfUseLink?.Dispose();
            _privacyNoticeLink?.Dispose();
            _thirdPartyLicenesLink?.Dispose();
            _centerLinksView?.Dispose();
            _copyrightLabel?.Dispose();
            _divider?.Dispose();
            _closeButton?.Dispose();

            _logo = null;
            _versionLabel = null;
            _deviceSerialNumberLabel = null;
            _versionView = null;
            _sendLogsText = null;
            _sendLogsButton = null;
            _sendLogsSpinner = null;
            _termsOfUseLink = null;
            _privacyNoticeLink = null;
            _thirdPartyLicenesLink = null;
            _centerLinksView = null;
            _copyrightLabel = null;
            _divider = null;
            _closeButton = null;
            // The base view is disposed last, after every subview it held.
            base.Dispose();
        }
        #endregion
    }
}
