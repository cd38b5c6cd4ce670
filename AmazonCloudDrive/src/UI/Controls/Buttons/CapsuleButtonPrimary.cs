/*
 * Configures CapsuleButton as a filled, shadowed, text-only button with no border. Its text uses
 * the Background theme colour on a Primary fill. Hover and pressed fills come from hex tokens
 * picked by StringTokenFromTheme. A non-null title also becomes the tooltip.
 */
using System.ComponentModel.Design;
using Amazon.CloudDrive.Helpers;
using AppKit;
using Foundation;

namespace Amazon.CloudDrive.UI.Controls.Buttons
{
    public sealed class CapsuleButtonPrimary : CapsuleButton
    {
        public CapsuleButtonPrimary(string title = null)
        {
            ClipsToBounds = true;
            WantsLayer = true;
            Layer.MasksToBounds = true;
            _withBorder = false;
            WantsShadow = true;
            ImagePosition = NSCellImagePosition.NoImage;
            BackgroundColor = UIExtensions.GetNSColor(Theme.Colors.Primary, 255);
            ActiveBackgroundColor = UIExtensions.ColorFromTheme(Theme.Colors.Secondary1, Theme.Colors.Secondary5);
            BackgroundColorPressed = UIExtensions.FromHexString(UIExtensions.StringTokenFromTheme("747474", "F1F1F1"), 255);
            HoverBackgroundColor = UIExtensions.FromHexString(UIExtensions.StringTokenFromTheme("4B4B4B", "E4E4E4"), 255);
            DisabledBackgroundColor = UIExtensions.GetNSColor(Theme.Colors.Secondary4, 255);
            DisabledTextColor = UIExtensions.GetNSColor(Theme.Colors.Secondary1, 255);
            TextColor = UIExtensions.GetNSColor(Theme.Colors.Background, 255);
            TextPressedColor = TextColor;
            // Assigning Selected after the colours copies the new BackgroundColor into the current
            // fill before the first draw.
            Selected = false;
            // A null title leaves both Title and ToolTip as the base class set them.
            if (title != null)
            {
                Title = title;
                ToolTip = title;
            }
        }
    }
}
