/*
 * Configures CapsuleButton as a transparent, text-only button with no padding. Hover and press
 * tint the background, and pressing also changes the text colour. It keeps the base defaults of no
 * border and no shadow.
 */
using System.ComponentModel.Design;
using Amazon.CloudDrive.Helpers;
using AppKit;
using Foundation;

namespace Amazon.CloudDrive.UI.Controls.Buttons
{
    public sealed class CapsuleButtonTertiary : CapsuleButton
    {
        public CapsuleButtonTertiary(string title = null)
        {
            ImagePosition = NSCellImagePosition.NoImage;
            Selected = false;
            BackgroundColor = NSColor.Clear;
            ActiveBackgroundColor = NSColor.Clear;
            HoverBackgroundColor = UIExtensions.GetNSColor(Theme.Colors.Secondary4, 255);
            BackgroundColorPressed = UIExtensions.GetNSColor(Theme.Colors.Secondary5, 255);
            TextColor = UIExtensions.GetNSColor(Theme.Colors.Secondary1, 255);
            TextPressedColor = UIExtensions.FromHexString(UIExtensions.StringTokenFromTheme("4B4B4B", "A9A9A9"), 255);
            // With both paddings at zero, a 60-point title gives IntrinsicContentSize max(100, 60)
            // by 40, that is 100 by 40. The drawn text sits centred without an inset.
            ContentPadding = 0;
            OuterPadding = 0;
            if (title != null)
            {
                Title = title;
                ToolTip = title;
            }
        }
    }
}
