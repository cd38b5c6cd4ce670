/*
 * Renders the backup row of the status popup from its view model, rebuilding a StatusPopupCell on
 * each refresh. When there are no backup items at all, it shows a fixed prompt whose button runs
 * the view model's action command. Otherwise it shows the view model's icon and text and a summary
 * of the state. A retry button text appears only when the backup has errors while completed or
 * suspended.
 */
using System;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.StatusPopup;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.UI.StatusPopup.Views;

public class BackupStateRowView : TransferStateRowView<IGlobalBackupTransferState>
{
    public BackupStateRowView(
        [AllowNull] string identifier
    ) : base(identifier)
    {
    }

    public override void RefreshView([AllowNull] TransferStateRowViewModel<IGlobalBackupTransferState> vm)
    {
        if (vm == null) throw new ArgumentNullException(nameof(vm));

        // A TotalCount of zero takes precedence over any status the view model computed, so
        // StatusIcon and StatusText are ignored here.
        if (vm.GlobalState.Stats.TotalCount == 0)
        {
            // CleanUp runs before StatsView is reassigned, in both branches.
            CleanUp();
            StatsView = new StatusPopupCell { Icon = _noBackupsIcon };
            StatsView.RefreshView(Strings.clouddrive_desktop_statuspopup_nobackups, null, null,
                                                     cta: () => vm.ActionCommand.Execute(null),
                                                     ctaText: Strings.clouddrive_desktop_onboarding_startbackup);
            InvalidateView();
            return;
        }

        CleanUp();
        NSImage icon = Images.Assets[vm.StatusIcon];
        string statusText = vm.StatusText;
        NSColor titleColor = UIExtensions.FadedTextColor;
        string retryActionText = null;

        // Both error cases use the error color and the retry text. Any other state keeps the faded
        // color and leaves retryActionText null, though the action callback is still passed.
        if (vm.GlobalState.Completed() && vm.GlobalState.WithErrors())
        {
            titleColor = UIExtensions.ErrorTextColor;
            retryActionText = Strings.clouddrive_desktop_login_ui_retry_button;
        }
        else if (vm.GlobalState.Suspended() && vm.GlobalState.WithErrors())
        {
            titleColor = UIExtensions.ErrorTextColor;
            retryActionText = Strings.clouddrive_desktop_login_ui_retry_button;
        }

        StatsView = new StatusPopupCell { Icon = icon, DetailsColor = titleColor };
        // Clicking the status text opens the view model's tab through OpenTabCommand, while the
        // call-to-action runs ActionCommand.
        StatsView.RefreshView(statusText,
            statusAction: () => vm.OpenTabCommand.Execute(null),
            statusDetailText: vm.GlobalState.ToStatusPopupSummary(),
            ctaText: retryActionText,
            cta: () => vm.ActionCommand.Execute(null));

        InvalidateView();
    }

    private static readonly NSImage _noBackupsIcon = Images.Assets[ImageType.BackupGray18];
}
