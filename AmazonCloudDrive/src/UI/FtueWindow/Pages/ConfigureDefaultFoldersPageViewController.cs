/*
 * Shows a loading placeholder until the window view model stops fetching account info, then swaps
 * in the main page view, configures it from the view model and wires the selection bindings. The
 * Pictures and Movies selected flags flow from the view model to the page, and clicks on the page
 * flip those flags back. The first subscription is disposed once the bindings are wired, and every
 * later subscription is collected in _scope and released in Dispose.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;
using NullGuard;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.FtueWindow.Pages
{
    public class ConfigureDefaultFoldersPageViewController : NSViewController
    {
        /// <summary>
        /// Stays null until account info has arrived and WireEvents runs; it holds every binding
        /// made after that point.
        /// </summary>
        private CompositeDisposable _scope;
        /// <summary>
        /// Watches only the fetching flag; WireEvents disposes it so the swap to the main view is
        /// done once.
        /// </summary>
        private readonly IDisposable _baseSubscriptions;

        private readonly FtueWindowViewModel _ftueWindowViewModel;

        public ConfigureDefaultFoldersPageViewController([AllowNull] FtueWindowViewModel ftueWindowViewModel)
        {
            if (ftueWindowViewModel == null)
            {
                throw new ArgumentNullException("ftueWindowViewModel", "[NullGuard] ftueWindowViewModel is null.");
            }

            _ftueWindowViewModel = ftueWindowViewModel;
            View = new ConfigureDefaultFoldersPage();
            // The hiding View property keeps the typed page, while AppKit reads the base property,
            // so both must point at the same instance.
            base.View = View;
            // The loading view is what the user sees until IsFetchingAccountInfo turns false.
            View.AddLoadingView();
            _baseSubscriptions = WireBaseEvents();
        }

        private IDisposable WireBaseEvents()
        {
            return _ftueWindowViewModel.ObservableForPropertyValue(x => x.IsFetchingAccountInfo)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isFetchingAccountInfo =>
                {
                    // Values of true are ignored; only the change to not fetching builds the main
                    // view.
                    if (!isFetchingAccountInfo)
                    {
                        View.AddMainView();
                        View.ConfigureView(_ftueWindowViewModel);
                        WireEvents();
                    }
                });
        }

        private void WireEvents()
        {
            // Without this, a later false value would add the main view and wire all bindings a
            // second time.
            _baseSubscriptions?.Dispose();
            _scope = new CompositeDisposable();

            _ftueWindowViewModel.ObservableForPropertyValue(x => x.IsPrimeUser)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(View.UpdateExtraInfo)
                .WithScope(_scope);

            _ftueWindowViewModel.ObservableForPropertyValue(x => x.Pictures.Selected)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(View.SetPicturesSelection)
                .WithScope(_scope);

            _ftueWindowViewModel.ObservableForPropertyValue(x => x.Movies.Selected)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(View.SetMoviesSelection)
                .WithScope(_scope);
            
            // If the page exposes no stream, the whole chain, including WithScope, is skipped and
            // no click binding is made.
            View.PicturesSelectionChanged?.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // The click carries no value, so the handler toggles the flag; the observation
                    // of Pictures.Selected then pushes the new value back to the page.
                    _ftueWindowViewModel.Pictures.Selected = !_ftueWindowViewModel.Pictures.Selected;
                })
                .WithScope(_scope);
            
            View.MoviesSelectionChanged?.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    _ftueWindowViewModel.Movies.Selected = !_ftueWindowViewModel.Movies.Selected;
                })
                .WithScope(_scope);
        }

        public new ConfigureDefaultFoldersPage View { get; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _baseSubscriptions?.Dispose();
                _scope?.Dispose();
                View?.Dispose();
            }

            // Nulled on both the disposing and finalizer paths.
            _scope = null;
            base.Dispose(disposing);
        }
    }
}
