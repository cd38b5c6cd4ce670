/*
 * Binds a first-run view model to an FtueView. Whenever the state's Page changes, the view is
 * refreshed on the main thread, and clicks on the three footer buttons are forwarded to the
 * matching action on the state. All subscriptions share one scope, which Dispose releases along
 * with the view.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using AppKit;
using ReactiveUI;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;

using NullGuard;

namespace Amazon.CloudDrive.UI.FtueWindow
{
    public class FtueViewController : NSViewController
    {
        private CompositeDisposable _scope;

        private readonly FtueWindowViewModel _viewModel;

        /// <summary>
        /// Hides the base View with the typed FtueView; the constructor assigns both, so AppKit and
        /// this class see the same instance.
        /// </summary>
        public new FtueView View { get; }

        public FtueViewController([AllowNull] FtueWindowViewModel viewModel)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));

            _viewModel = viewModel;
            View = new FtueView();
            base.View = View;

            WireEvents();
        }

        private void WireEvents()
        {
            _scope = new CompositeDisposable();

            // Refreshes both the footer and the page on each Page change; ObserveOn keeps the
            // AppKit work on the main thread even if the state changes elsewhere.
            this._viewModel.State.ObservableForPropertyValue(x => x.Page)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    this.View.UpdateState(_viewModel);
                }).WithScope(_scope);

            // The button streams are non-null here because the view was built just before
            // WireEvents runs.
            this.View.OnPrimaryActionInvoked.ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
            {
                _viewModel.State.OnPrimaryAction();
            }).WithScope(_scope);

            this.View.OnSecondaryActionInvoked.ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
            {
                _viewModel.State.OnSecondaryAction();
            }).WithScope(_scope);

            this.View.OnHyperlinkActionInvoked.ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
            {
                _viewModel.State.OnHyperlinkAction();
            }).WithScope(_scope);
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                _scope?.Dispose();
                View?.Dispose();
            }

            _scope = null;

            base.Dispose(disposing);
        }
    }
}
