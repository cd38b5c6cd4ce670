/*
 * Fixed colors, fonts, sizes, positions, image resource names and URL fragments for the login
 * window, read by the window controller and the policy delegate when they lay out views and
 * inspect URLs. Every member is static readonly, so the theme colors are resolved through the UI
 * helpers once, when the class is first used.
 */
using AppKit;
using CoreGraphics;

using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Login
{
    public static class LoginConstants
    {

        public static readonly CGColor Background = UIExtensions.GetNSColor(UI.Theme.Colors.FAB).CGColor;
        public static readonly string HelveticaFont = "Helvetica";

        /// <summary>
        /// The controller compares this against the main-frame URL after lowercasing it, so it must
        /// stay lowercase. A match hides the back panel.
        /// </summary>
        public static readonly string AuthPortalSignInUrlPart = "/ap/signin";

        /// <summary>
        /// Matched as a plain substring of any URL opened in a new window, to record a terms-of-use
        /// metric.
        /// </summary>
        public static readonly string TermOfUseNodeId = "201376540";

        /// <summary>
        /// The container sits right of the 500-wide welcome view: 500 + 380 = 880, the width given
        /// in AuthPortalWindowSize.
        /// </summary>
        public static readonly CGPoint AuthPortalContainerLocation = new CGPoint(500, 0);
        public static readonly CGSize AuthPortalContainerSize = new CGSize(380, 528);

        public static readonly CGSize BackButtonSize = new CGSize(150, 20);
        public static readonly CGSize AuthPortalWindowSize = new CGSize(880, 530);

        public static readonly NSColor NoNetworkAuthPortalTitleTextColor = UIExtensions.FromHex(27, 33, 35);
        public static readonly NSColor NoNetworkAuthPortalDescTextColor = UIExtensions.FromHex(88, 88, 88);
        public static readonly string NoNetworkAlertIconName = "signin-alert";
        public static readonly CGSize NoNetworkAlertIconSize = new CGSize(30, 25);
        public static readonly string HelveticaNeue = "HelveticaNeue";

        /// <summary>
        /// When the back panel is shown, the web view gives up this 40-point height: 528 - 40 =
        /// 488.
        /// </summary>
        public static readonly CGSize BackPanelSize = new CGSize(380, 40);
        public static readonly NSColor BackPanelBackgroundColor = UIExtensions.GetNSColor(UI.Theme.Colors.FAB);
        public static readonly NSColor BackButtonTextColor = UIExtensions.FromHex(13, 115, 255);
        public static readonly float BackButtonTextSize = 12;
        public static readonly string BackButtonImageName = "signinBackArrow";
        public static readonly CGSize BackButtonImageSize = new CGSize(6, 11);
        public static readonly NSColor BackPanelBorderColor = UIExtensions.GetNSColor(UI.Theme.Colors.Secondary4);

        public static readonly CGSize AuthPortalWelcomeViewSize = new CGSize(500, 528);
        public static readonly CGColor WelcomeViewBackgroundColor = UIExtensions.GetNSColor(UI.Theme.Colors.FAB).CGColor;
        public static readonly NSColor WelcomeViewSubtitleTextColor = UIExtensions.GetNSColor(UI.Theme.Colors.Secondary1);
        public static readonly float WelcomeViewSubtitleTextSize = 16;

        public static readonly CGPoint WelcomeViewSubtitleLocation = new CGPoint(81, 57);
        public static readonly CGColor WelcomeScreenRightBorderColor = UIExtensions.GetNSColor(UI.Theme.Colors.Secondary4).CGColor;

        public static readonly string HelveticaLightFont = "Helvetica-Light";

        public static readonly string WelcomeImageName = "backup-illustration-login";
        public static readonly CGPoint WelcomeImageContainerLocation = new CGPoint(81, 125);
        public static readonly CGSize WelcomeImageContainerSize = new CGSize(320, 406);
        public static readonly NSColor WelcomeTextDescColor = UIExtensions.GetNSColor(UI.Theme.Colors.Secondary1);
        public static readonly float WelcomeImageTextFontSize = 13;

    }
}
