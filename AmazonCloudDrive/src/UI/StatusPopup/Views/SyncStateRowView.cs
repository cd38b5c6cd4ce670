/*
 * Sync-specific status row that redraws its cell like the base row. It also treats a suspended
 * sync with errors as failed, giving it the error color and a retry action.
 */
using System;
using NullGuard;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.StatusPopup.Views
{
    [NullGuard(ValidationFlags.AllPublic)]
    public class SyncStateRowView : TransferStateRowView<IGlobalSyncTransferState>
    {
        public SyncStateRowView(string identifier)
            : base(identifier)
        {
            if (identifier == null)
                throw new ArgumentNullException(nameof(identifier));
        }

        public override void RefreshView(TransferStateRowViewModel<IGlobalSyncTransferState> vm)
        {
            if (vm == null)
                throw new ArgumentNullException(nameof(vm));

            // Removes the previous cell and its constraints first, so each refresh leaves exactly
            // one cell in the row.
            CleanUp();

            var icon = Images.Assets[vm.StatusIcon];
            var text = vm.StatusText;
            var detailsColor = UIExtensions.FadedTextColor;
            string actionText = null;
            // A null state is not filtered here.
            var state = vm.GlobalState;
            // A state that is either completed or suspended with errors gets the same error
            // styling. Any other state keeps the faded details color and a null action text.
            if (state.Completed() &&
                state.WithErrors())
            {
                detailsColor = UIExtensions.ErrorTextColor;
                actionText = Strings.clouddrive_desktop_login_ui_retry_button;
            }
            else if (state.Suspended() &&
                     state.WithErrors())
            {
                detailsColor = UIExtensions.ErrorTextColor;
                actionText = Strings.clouddrive_desktop_login_ui_retry_button;
            }

            StatsView = new StatusPopupCell
            {
                Icon = icon,
                DetailsColor = detailsColor
            };

            // The closures capture this call's view model, and the cell is replaced on each
            // refresh, so clicks always run the commands of the most recent view model.
            StatsView.RefreshView(
                text,
                () =>
                {
                    vm.OpenTabCommand.Execute(null);
                },
                vm.GlobalState.ToStatusPopupSummary(),
                actionText,
                () =>
                {
                    vm.ActionCommand.Execute(null);
                });

            InvalidateView();
        }
    }
}
