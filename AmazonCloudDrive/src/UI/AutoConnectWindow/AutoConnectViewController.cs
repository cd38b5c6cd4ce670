/*
 * Hosts the auto-connect view and turns its button clicks into view-model commands. Subscriptions
 * are kept in one composite scope and released together with the view on dispose.
 */
using System;
using Amazon.CloudDrive.Helpers;
using AppKit;
using NullGuard;
using System.Reactive.Disposables;

namespace Amazon.CloudDrive.UI.AutoConnectWindow
{
    public class AutoConnectViewController : NSViewController
    {
        private readonly CompositeDisposable _scope;
        private readonly AutoConnectWindowViewModel _viewModel;

        [AllowNull]
        public new AutoConnectView View { get; }

        public AutoConnectViewController(AutoConnectWindowViewModel viewModel)
        {
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            _scope = new CompositeDisposable();
            // The typed View property and base.View are set to the same instance, so AppKit
            // displays the view this controller subscribes to.
            View = new AutoConnectView(viewModel);
            base.View = View;
            WireEvents();
        }

        private void WireEvents()
        {
            // The checkbox value must be copied to the view model before StartCommand runs,
            // because the view model's start handler reads IsOneTimeBackup to pick between a
            // one-time import and backup configuration.
            View.ButtonStart.Subscribe(_ =>
            {
                _viewModel.IsOneTimeBackup = View.IsOneTimeBackup;
                _viewModel.StartCommand.Execute(null);
            }).WithScope(_scope);

            View.ButtonSkip.Subscribe(_ => _viewModel.CloseCommand.Execute(null))
                            .WithScope(_scope);

            View.ButtonDoNotAskAgain.Subscribe(_ => _viewModel.DontAskAgainCommand.Execute(null))
                                    .WithScope(_scope);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Subscriptions end before the view is disposed, so no click handler runs against
                // released buttons.
                _scope.Dispose();
                View?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
