/*
 * Restyles CapsuleButton for side-menu use by overwriting its colour defaults and turning off
 * always-bold titles in the constructor, while drawing, hover and selection logic stay in the base
 * class.
 */
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls.Buttons
{
    /// <summary>
    /// Side-menu entry using regular-weight text unless selected, so selection shows as bold plus a
    /// filled background.
    /// </summary>
    public class CapsuleButtonSideMenu : CapsuleButton
    {
        public CapsuleButtonSideMenu()
        {
            // The base class uses TextColor for resting, hover and selected text, but
            // TextPressedColor keeps its inherited default during a press.
            TextColor = UIExtensions.GetNSColor(Theme.Colors.Primary, 255);
            // With this off, GetFontBasedOnState returns bold only while Selected, so
            // IntrinsicContentSize measures unselected titles in the regular font.
            TextAlwaysBold = false;
            BackgroundColor = AppKit.NSColor.Clear;
            // A press shows the same fill as selection until mouse-up switches to the hover
            // colour.
            BackgroundColorPressed = UIExtensions.GetNSColor(Theme.Colors.Secondary5, 255);

            // Both theme branches currently assign identical colours.
            if (UIExtensions.ActiveThemeMode == ThemeMode.Light)
            {
                SelectedBackgroundColor = UIExtensions.GetNSColor(Theme.Colors.Secondary5, 255);
                ActiveBackgroundColor = UIExtensions.GetNSColor(Theme.Colors.Secondary5, 255);
                HoverBackgroundColor = UIExtensions.GetNSColor(Theme.Colors.Secondary4, 255);
            }
            else
            {
                SelectedBackgroundColor = UIExtensions.GetNSColor(Theme.Colors.Secondary5, 255);
                ActiveBackgroundColor = UIExtensions.GetNSColor(Theme.Colors.Secondary5, 255);
                HoverBackgroundColor = UIExtensions.GetNSColor(Theme.Colors.Secondary4, 255);
            }
        }
    }
}
