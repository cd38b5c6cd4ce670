/*
 * Ftue pages in declared order, from Welcome at 0 to Upsell at 3.
 */
using ReactiveUI;

namespace Amazon.CloudDrive.UI.FtueWindow
{
    public enum FtuePage
    {
        Welcome,
        ConfigureAnyFolders,
        BulkDownload,
        Upsell
    }
}
