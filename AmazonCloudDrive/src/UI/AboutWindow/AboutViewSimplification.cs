using System;
using AppKit;
using Foundation;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.Resources;
using CoreGraphics;
using Amazon.CloudDrive.UI.Utilities;
using Amazon.CloudDrive.Helpers;
using static Amazon.CloudDrive.Helpers.UIExtensions;
using Theme = Amazon.CloudDrive.UI.Theme;
using System.Reactive;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.UI.AboutWindow
{
    public class AboutViewSimplification : NSView
    {
        private readonly AboutViewModel _viewModel;

        private NSImageView _logo;

        private NSTextField _versionLabel;
        private NSTextField _versionText;

        private NSTextField _deviceSerialNumberLabel;
        private NSTextField _deviceSerialNumberText;

        private DriveButton _termsOfUseLink;
        private DriveButton _privacyNoticeLink;
        private DriveButton _thirdPartyLicenesLink;

        private NSTextField _copyrightLabel;
        private NSBox _divider;
        private NSStackView _centerLinksView;

        private NSView _logsContainer;
        private NSTextField _sendLogsText;
        private CapsuleButton _sendLogsButton;
        private ColoredProgressIndicator _sendLogsSpinner;

        private CapsuleButton _closeButton;
        /// <summary>
        /// Each stream is taken from the control field at the moment the property is read.
        /// Subscribe after construction, when the fields are set, and before Dispose, which nulls
        /// them.
        /// </summary>
        public IObservable<Unit> CloseButton => _closeButton.AsObservable();
        public IObservable<Unit> TermsOfUseLink => _termsOfUseLink.AsObservable();
        public IObservable<Unit> PrivacyNoticeLink => _privacyNoticeLink.AsObservable();
        public IObservable<Unit> ThirdPartyLicenesLink => _thirdPartyLicenesLink.AsObservable();
        public IObservable<Unit> SendLogsButton => _sendLogsButton.AsObservable();

        /// <summary>
        /// The null check must come before Initialize, because creating the controls reads
        /// _viewModel.AppInfo.Version and DeviceSerialId; AppInfo must also already be set at that
        /// point.
        /// </summary>
        public AboutViewSimplification(AboutViewModel viewModel)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));
            _viewModel = viewModel;

            Initialize();
        }

        /// <summary>
        /// Controls are added as subviews before any constraint is made, because a constraint
        /// between two views needs both in the same view hierarchy. Turning off autoresizing-mask
        /// translation keeps the explicit width and height constraints from clashing with
        /// constraints generated from the frame.
        /// </summary>
        private void Initialize()
        {
            WantsLayer = true;
            TranslatesAutoresizingMaskIntoConstraints = false;
            CreateAndAddViews();
            CreateConstraints();
        }

        /// <summary>
        /// Only the button's enabled state changes; the spinner is driven separately through
        /// ToggleSpinner.
        /// </summary>
        public void EnableSendLogs()
        {
            _sendLogsButton.Enabled = true;
        }

        public void DisableSendLogs()
        {
            _sendLogsButton.Enabled = false;
        }

        /// <summary>
        /// Creates each control with its text, font and color, then places it. The three send-logs
        /// controls go inside _logsContainer rather than this view, so their constraints are
        /// measured against that box.
        /// </summary>
        private void CreateAndAddViews()
        {
            _logo = new NSImageView()
            {
                Image = Images.Assets[ImageType.AmazonPhotosLogo],
                ImageAlignment = NSImageAlignment.Center,
                ImageFrameStyle = NSImageFrameStyle.None,
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            _versionLabel = new NSTextField()
            {
                StringValue = TrimTextBeforeColon(Strings.clouddrive_desktop_aboutwindow_versionformat),
                Editable = false,
                Selectable = true,
                Alignment = NSTextAlignment.Center,
                Bordered = false,
                DrawsBackground = false,
                TextColor = PrimaryTextColor,
                Font = GetEmberFontOrDefault(16, FontWeight.Regular),
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "AboutView_Version_Label"
            };

            _versionText = new NSTextField()
            {
                StringValue = _viewModel.AppInfo.Version,
                Editable = false,
                Selectable = true,
                Alignment = NSTextAlignment.Center,
                Bordered = false,
                DrawsBackground = false,
                TextColor = PrimaryTextColor,
                Font = GetEmberFontOrDefault(14, FontWeight.Regular),
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "AboutView_Version_Text"
            };

            _deviceSerialNumberLabel = new NSTextField()
            {
                StringValue = TrimTextBeforeColon(Strings.clouddrive_desktop_aboutwindow_deviceSerialNumberformat),
                Editable = false,
                Selectable = true,
                Alignment = NSTextAlignment.Center,
                Bordered = false,
                DrawsBackground = false,
                TextColor = PrimaryTextColor,
                Font = GetEmberFontOrDefault(16, FontWeight.Regular),
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "AboutView_DeviceSerialNumber_Label"
            };

            _deviceSerialNumberText = new NSTextField()
            {
                StringValue = _viewModel.AppInfo.DeviceSerialId,
                Editable = false,
                Selectable = true,
                Alignment = NSTextAlignment.Center,
                Bordered = false,
                DrawsBackground = false,
                TextColor = PrimaryTextColor,
                Font = GetEmberFontOrDefault(14, FontWeight.Regular),
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "AboutView_DeviceSerialNumber_Text"
            };

            _sendLogsText = NewDescription(Strings.clouddrive_desktop_send_logs_tooltip);
            _sendLogsText.Font = GetEmberFontOrDefault(12, FontWeight.Regular);
            _sendLogsText.TextColor = UIExtensions.GetNSColor(Theme.Colors.Secondary1);

            _sendLogsButton = new CapsuleButtonSecondary(Strings.clouddrive_desktop_send_logs_button_text);
            _sendLogsButton.SetIdentifier("AboutView_SendLogs_Button");

            _sendLogsSpinner = new ColoredProgressIndicator();
            _sendLogsSpinner.SetColor(PrimaryTextColor);

            _logsContainer = new NSView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true
            };
            _logsContainer.SetBackgroundColor(UIExtensions.GetNSColor(Theme.Colors.Background));
            
            // Border, width and corner radius are set on the backing layer, which exists because
            // WantsLayer is set above. The check skips this styling instead of failing when no
            // layer is present.
            if (_logsContainer.Layer != null)
            {
                _logsContainer.Layer.BorderColor = UIExtensions.GetNSColor(Theme.Colors.Secondary4).CGColor;
                _logsContainer.Layer.BorderWidth = 1;
                _logsContainer.Layer.CornerRadius = 4;
            }

            _termsOfUseLink = DriveButton.HyperlinkButton(Strings.clouddrive_desktop_aboutwindow_termsofuse, 14);
            _termsOfUseLink.SetIdentifier("AboutView_TermsOfUse_Button");
            // Each link's font is replaced with 13 point regular after the button is created.
            _termsOfUseLink.Font = UIExtensions.GetEmberFontOrDefault(13, UIExtensions.FontWeight.Regular);
            _thirdPartyLicenesLink = DriveButton.HyperlinkButton(Strings.clouddrive_desktop_aboutwindow_thirdpartylicenses, 14);
            _thirdPartyLicenesLink.Font = UIExtensions.GetEmberFontOrDefault(13, UIExtensions.FontWeight.Regular);
            _thirdPartyLicenesLink.SetIdentifier("AboutView_ThirdPartyLicense_Button");
            _privacyNoticeLink = DriveButton.HyperlinkButton(Strings.clouddrive_desktop_aboutwindow_privacynotice, 14);
            _privacyNoticeLink.Font = UIExtensions.GetEmberFontOrDefault(13, UIExtensions.FontWeight.Regular);
            _privacyNoticeLink.SetIdentifier("AboutView_PrivacyNotice_Button");
            _centerLinksView = new NSStackView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal
            };

            _copyrightLabel = NewDescription(_viewModel.CopyrightNotice);
            _copyrightLabel.Font = GetEmberFontOrDefault(12, FontWeight.Regular);
            _copyrightLabel.TextColor = UIExtensions.GetNSColor(Theme.Colors.Secondary1);

            _divider = NewDivider();

            // Created without a title; the title and identifier are then set through the
            // initializer.
            _closeButton = new CapsuleButtonSecondary(null)
            {
                Title = Strings.clouddrive_desktop_about_close,
                Identifier = "AboutView_Close_Button"
            };

            AddSubview(_logo);
            AddSubview(_versionLabel);
            AddSubview(_versionText);
            AddSubview(_deviceSerialNumberLabel);
            AddSubview(_deviceSerialNumberText);

            _logsContainer.AddSubview(_sendLogsText);
            _logsContainer.AddSubview(_sendLogsButton);
            _logsContainer.AddSubview(_sendLogsSpinner);
            AddSubview(_logsContainer);

            // Center gravity with equal spacing spreads the three links evenly across the stack.
            // The constraints fix the stack's width at the view width minus 91 on each side: 624 -
            // 182 = 442.
            _centerLinksView.SetViews(new NSView[]{ _termsOfUseLink, _privacyNoticeLink, _thirdPartyLicenesLink }, NSStackViewGravity.Center);
            _centerLinksView.Distribution = NSStackViewDistribution.EqualSpacing;
            AddSubview(_centerLinksView);

            AddSubview(_copyrightLabel);

            AddSubview(_divider);

            AddSubview(_closeButton);
        }

        /// <summary>
        /// Gives the view a fixed size and fixes the position of every control relative to this
        /// view or to its neighbour.
        /// </summary>
        private void CreateConstraints()
        {
            // All offsets are fixed points, and negative Plus values move trailing or bottom edges
            // inward. The view is pinned to 624 by 572. The logo starts 59 from the top and is 38
            // tall, so it ends at 97 and the version label begins 63 lower, at 160. The logs box
            // is inset 10 on each side, so it is 604 wide and 100 tall. Inside it the text sits 16
            // from its top and the button 44 from its top, with the 15 by 15 spinner 10 to the
            // button's left. The divider sits 67 above the bottom edge, and the close button
            // starts 10 below the divider's top.
            AddConstraints(
                this
                    .WithWidth(624),
                this
                    .WithHeight(572),
                _logo
                    .SameTopAs(this)
                    .Plus(59),
                _logo
                    .WithWidth(200),
                _logo
                    .WithHeight(38),
                _logo
                    .CenteredHorizontally(this),
                _versionLabel
                    .Below(_logo)
                    .Plus(63),
                _versionLabel
                    .CenteredHorizontally(this),
                _versionText
                    .Below(_versionLabel)
                    .Plus(5),
                _versionText
                    .CenteredHorizontally(this),
                _deviceSerialNumberLabel
                    .Below(_versionText)
                    .Plus(17),
                _deviceSerialNumberLabel
                    .CenteredHorizontally(this),
                _deviceSerialNumberText
                    .Below(_deviceSerialNumberLabel)
                    .Plus(5),
                _deviceSerialNumberText
                    .CenteredHorizontally(this),
                _logsContainer
                    .Below(_deviceSerialNumberText)
                    .Plus(36),
                _logsContainer
                    .CenteredHorizontally(this),
                _logsContainer
                    .SameLeadingAs(this)
                    .Plus(10),
                _logsContainer
                    .SameTrailingAs(this)
                    .Plus(-10),
                _logsContainer
                    .WithHeight(100),

                _sendLogsText
                    .SameTopAs(_logsContainer)
                    .Plus(16),
                _sendLogsText
                    .CenteredHorizontally(_logsContainer),
                _sendLogsText
                    .WithHeight(28),
                _sendLogsText
                    .SameLeadingAs(_logsContainer)
                    .Plus(10),
                _sendLogsText
                    .SameTrailingAs(_logsContainer)
                    .Plus(-10),
                _sendLogsButton
                    .CenteredHorizontally(_logsContainer),
                _sendLogsButton
                    .SameTopAs(_logsContainer)
                    .Plus(44),
                _sendLogsSpinner
                    .CenteredVertically(_sendLogsButton),
                _sendLogsSpinner
                    .ToTheLeftOf(_sendLogsButton)
                    .Plus(-10),
                _sendLogsSpinner
                    .WithHeight(15),
                _sendLogsSpinner
                    .WithWidth(15),

                _centerLinksView
                    .Below(_logsContainer)
                    .Plus(39),
                _centerLinksView
                    .SameHeightAs(_privacyNoticeLink),
                _centerLinksView
                    .SameHeightAs(_privacyNoticeLink),
                _centerLinksView
                    .SameLeadingAs(this)
                    .Plus(91),
                _centerLinksView
                    .SameTrailingAs(this)
                    .Plus(-91),

                _copyrightLabel
                    .Below(_centerLinksView)
                    .Plus(20),
                _copyrightLabel
                    .CenteredHorizontally(this),

                _divider
                    .WithHeight(1),
                _divider
                    .SameLeadingAs(this)
                    .Plus(5),
                _divider
                    .SameTrailingAs(this)
                    .Plus(-5),
                _divider
                    .SameBottomAs(this)
                    .Plus(-67),

                _closeButton
                    .SameTopAs(_divider)
                    .Plus(10),
                _closeButton
                    .SameTrailingAs(this)
                    .Plus(-13)
            );
        }

        /// <summary>
        /// Shows progress while logs are sent. StartAnimation and StopAnimation take a sender
        /// argument, which is null here.
        /// </summary>
        public void ToggleSpinner(bool enable)
        {
            if (enable)
            {
                _sendLogsSpinner.StartAnimation(null);
            }
            else
            {
                _sendLogsSpinner.StopAnimation(null);
            }
        }

        /// <summary>
        /// Declared with new, so it hides NSObject.Dispose instead of overriding it: it runs only
        /// when called on a reference typed as this class. Child controls are disposed first, then
        /// the fields are nulled so the view holds no references to them, and base.Dispose runs
        /// last.
        /// </summary>
        public new void Dispose()
        {
            _logo?.Dispose();
            _versionLabel?.Dispose();
            _deviceSerialNumberLabel?.Dispose();
            _logsContainer?.Dispose();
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
            _versionText = null;
            _deviceSerialNumberLabel = null;
            _deviceSerialNumberText = null;
            _logsContainer = null;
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

            base.Dispose();
        }

        /// <summary>
        /// Returns the text up to and including the first colon, for example "Version: 1" gives
        /// "Version:". When no colon is present, IndexOfAny returns -1 and Substring(0, 0) yields
        /// an empty string rather than the whole input.
        /// </summary>
        [return: NotNull]
        public string TrimTextBeforeColon([DisallowNull] string stringToTrim)
        {
            if (stringToTrim == null) { throw new ArgumentNullException(nameof(stringToTrim)); }
            // Searches for both the ASCII colon and the full-width colon; whichever appears first
            // sets the cut.
            char[] chars = new char[] { ':', '：' };
            int colonIndex = stringToTrim.IndexOfAny(chars);
            string trimmedString = stringToTrim.Substring(0, colonIndex + 1);
            return trimmedString is null ? throw new InvalidOperationException() : trimmedString;
        }
    }
}
