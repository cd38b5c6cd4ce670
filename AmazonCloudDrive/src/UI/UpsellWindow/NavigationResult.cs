using System;

namespace Amazon.CloudDrive.UI.UpsellWindow
{
    /// <summary>
    /// What the upsell web view does with a navigation. None lets it go on in the view; the
    /// flags combine (cancel it and open it in the browser, cancel it and close the modal).
    /// </summary>
    [Flags]
    public enum NavigationResult
    {
        None = 0,
        Cancel = 1,
        LaunchExternal = 2,
        CloseBrowser = 4,
        InApp = 8,
        LaunchInAppAsPopup = 16
    }
}
