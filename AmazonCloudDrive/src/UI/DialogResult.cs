/*
 * Each outcome has an explicit value; FailedToOpen, at -1, is the only negative one.
 */
using AppKit;

namespace Amazon.CloudDrive.UI
{
    public enum DialogResult
    {
        FailedToOpen = - 1,
        CancelClicked = 0,
        PositiveActionClicked = 1,
        NegativeActionClicked = 2
    }
}
