/*
 * Base row for a transfer entry in the status popup. Each refresh discards the current
 * StatusPopupCell, builds a new one from the view model and adds it with constraints that make it
 * fill the row. Those constraints are kept in a field so CleanUp can remove exactly them before
 * the next cell goes in.
 */
using System;
using AppKit;
using NullGuard;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.StatusPopup.Views
{
    [NullGuard(ValidationFlags.AllPublic)]
    public abstract class TransferStateRowView<TGlobalTransferState> : NSView
        where TGlobalTransferState : IGlobalTransferState
    {
        private NSLayoutConstraint[] _constraints;
        /// <summary>
        /// Because this constructor is private, subclasses cannot use it and must supply an
        /// identifier.
        /// </summary>
        private TransferStateRowView()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
        }

        protected TransferStateRowView(string identifier)
        {
            Identifier = identifier;
        }

        public virtual void RefreshView(TransferStateRowViewModel<TGlobalTransferState> vm)
        {
            if (vm == null)
                throw new ArgumentNullException(nameof(vm));

            CleanUp();

            var icon = Images.Assets[vm.StatusIcon];
            var text = vm.StatusText;
            var detailsColor = UIExtensions.FadedTextColor;
            string actionText = null;
            // The property pattern skips a null state. Only a completed state with errors gets the
            // error color and the retry action.
            if (vm.GlobalState is { } globalTransferState &&
                globalTransferState.Completed() &&
                globalTransferState.WithErrors())
            {
                detailsColor = UIExtensions.ErrorTextColor;
                actionText = Strings.clouddrive_desktop_login_ui_retry_button;
            }

            StatsView = new StatusPopupCell
            {
                Icon = icon,
                DetailsColor = detailsColor
            };
            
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

        /// <summary>
        /// Expects StatsView to hold a new cell, so call it once after each CleanUp and cell
        /// assignment.
        /// </summary>
        protected void InvalidateView()
        {
            AddSubview(StatsView);
            _constraints = StatsView.FillingView(this);
            AddConstraints(_constraints);

            NeedsDisplay = true;
        }

        protected void CleanUp()
        {
            // Also runs when there is no cell and no constraints, as on the first refresh or a
            // repeated dispose.
            StatsView?.RemoveFromSuperview();
            StatsView?.Dispose();
            StatsView = null;

            if (_constraints != null)
            {
                RemoveConstraints(_constraints);
            }
            _constraints = null;
        }

        /// <summary>
        /// Null before the first refresh and between CleanUp and the next cell being assigned.
        /// </summary>
        [AllowNull]
        protected StatusPopupCell StatsView { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                CleanUp();
            base.Dispose(disposing);
        }
    }
}
