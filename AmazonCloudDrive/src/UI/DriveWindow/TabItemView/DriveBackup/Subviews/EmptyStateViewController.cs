/*
 * Hosts an EmptyStateView and turns each Get Started click into a run of the view model's
 * OpenGetStartedCommand, with null as its parameter. The subscription is made in the constructor
 * and ended on dispose.
 */
using System;
using AppKit;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews
{
    public class EmptyStateViewController : NSViewController
    {
        private readonly EmptyBackupStateViewModel _viewModel;

        private IDisposable? _getStarted;

        public EmptyStateViewController(EmptyBackupStateViewModel viewModel)
        {
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            // View is assigned before WireEvents, because TypedView casts View to reach the
            // button's click observable.
            View = new EmptyStateView();
            View.SetBackgroundColor(NSColor.Clear);

            WireEvents();
        }

        private EmptyStateView TypedView => (EmptyStateView)View!;

        private void WireEvents()
        {
            _getStarted = TypedView.GetStarted!
                .Subscribe(_ =>
                {
                    _viewModel.OpenGetStartedCommand.Execute(null);
                });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Ends the click subscription so the command no longer runs from this view after
                // the controller is disposed.
                _getStarted?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
