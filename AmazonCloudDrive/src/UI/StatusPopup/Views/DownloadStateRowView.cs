/*
 * Binds the download row to the generic transfer row view, passing the identifier through and
 * adding no behavior of its own.
 */
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.StatusPopup;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.UI.StatusPopup.Views;

public class DownloadStateRowView : TransferStateRowView<IGlobalDownloadTransferState>
{
    public DownloadStateRowView(
        [AllowNull] string identifier
    ) : base(identifier)
    {
    }
}
