/*
 * Hosts an ErrorView bound to the view model's TransferItems. Close shuts the window, and Retry
 * All runs RetryErroredUploadsCommand with a null parameter. Both subscriptions live in _scope and
 * end when the controller is disposed.
 */
using System;
using AppKit;
using System.Reactive.Disposables;
using JetBrains.Annotations;
using Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.ErrorWindow
{
    public class ErrorViewController : NSViewController
    {
        private CompositeDisposable _scope;

        public ErrorViewController([NotNull] ErrorWindowViewModel viewModel)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));
            
            _scope = new CompositeDisposable();
            
            var customView = new ErrorView<TransferItem>(viewModel, viewModel.TransferItems);
            View = customView;
            
            customView.CloseButtonClick.Subscribe(_ => OnClose()).WithScope(_scope);
            customView.RetryAllButtonClick.Subscribe(_ => viewModel.RetryErroredUploadsCommand.Execute(null))
                .WithScope(_scope);
        }

        private void OnClose() => View.Window?.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The subscriptions are disposed before the view, so no click handler can run
                // against a view that is being torn down.
                _scope.Dispose();
                View?.Dispose();
            }
            
            _scope = null;
            
            base.Dispose(disposing);
        }
    }
}
