/*
 * Configures CapsuleButton as a shadowed, borderless, text-only button drawn in the Primary colour
 * over a theme-picked background. Hover and pressed fills come from hex tokens. A non-null title
 * also becomes the tooltip.
 */
using System.ComponentModel.Design;
using Amazon.CloudDrive.Helpers;
using AppKit;
using Foundation;

namespace Amazon.CloudDrive.UI.Controls.Buttons
{
    public sealed class CapsuleButtonSecondary : CapsuleButton
    {
        public CapsuleButtonSecondary(string title = null)
        {
            _withBorder = false;
            WantsShadow = true;
            ImagePosition = NSCellImagePosition.NoImage;
            // Here Selected runs before BackgroundColor is set, so the current fill briefly holds
            // the earlier colour. DrawRect replaces it with BackgroundColor on each redraw while
            // unselected and not showing mouse colours.
            Selected = false;
            BackgroundColor = UIExtensions.ColorFromTheme(Theme.Colors.Background, Theme.Colors.Secondary5);
            HoverBackgroundColor = UIExtensions.FromHexString(UIExtensions.StringTokenFromTheme("E4E4E4", "4B4B4B"), 255);
            BackgroundColorPressed = UIExtensions.FromHexString(UIExtensions.StringTokenFromTheme("F1F1F1", "747474"), 255);
            ActiveBackgroundColor = BackgroundColor;
            DisabledBackgroundColor = UIExtensions.GetNSColor(Theme.Colors.Background, 255);
            DisabledTextColor = UIExtensions.GetNSColor(Theme.Colors.Secondary2, 255);
            TextColor = UIExtensions.GetNSColor(Theme.Colors.Primary, 255);
            if (title != null)
            {
                Title = title;
                ToolTip = title;
            }
        }
    }
}
