/*
 * Shows one of three panes in a white host view, chosen from two view-model flags: a centred
 * spinner while loading, the ActivityViewController's view while backing up, and NoActivityView
 * otherwise. The constructor builds everything at once. CreateAndAddViews layers the three panes
 * over the same area, and WireEvents subscribes to IsLoading and IsBackingUp so that each change
 * reaches UpdateView on the main thread. The subscription is held in _scope, and Dispose releases
 * it together with the views.
 */
using System;
using AppKit;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.Helpers;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.ActivityWindow
{
    public class ActivityWindowViewController : NSViewController
    {
        private readonly ActivityViewModel _activityViewModel;
        /// <summary>
        /// Holds the flag subscription from WireEvents; disposing it in Dispose stops further
        /// UpdateView calls.
        /// </summary>
        private CompositeDisposable _scope;
    
        private NoActivityView _noActivityView;
        private NSProgressIndicator _loadingIndicator;
        private NSView _activityView;

        public ActivityWindowViewController(ActivityViewModel activityViewModel)
        {
            // Rejects a null view model at once, because WireEvents and the embedded
            // ActivityViewController both read it during construction.
            if (activityViewModel == null)
                throw new ArgumentNullException(nameof(activityViewModel), "[NullGuard] activityViewModel is null.");
            _activityViewModel = activityViewModel;
            Initialize();
        }
    
        private void Initialize()
        {
            View = new NSView { TranslatesAutoresizingMaskIntoConstraints = false };
            View.SetBackgroundColor(NSColor.White);
            
            CreateAndAddViews();
            WireEvents();
        }

        private void CreateAndAddViews()
        {
            // Starts hidden so that the spinner is the pane meant to show until the first flag
            // update.
            _noActivityView = new NoActivityView { Hidden = true };

            _loadingIndicator = new NSProgressIndicator
            {
                Identifier = "_loadingIndicator",
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning,
                Hidden = false,
                TranslatesAutoresizingMaskIntoConstraints = false
            };
            _loadingIndicator.StartAnimation(this);

            // Only this controller's view is kept in a field, not the controller object itself.
            ActivityViewController activityViewController = new ActivityViewController(_activityViewModel);
            _activityView = activityViewController.View;

            // Later subviews draw above earlier ones, so the full-size activity view sits on top
            // and must be hidden for the spinner or the empty state beneath it to be seen.
            View.AddSubview(_loadingIndicator);
            View.AddSubview(_noActivityView);
            View.AddSubview(_activityView);

            // The spinner is only centred, while the other two panes are pinned to all four edges
            // and fill the host.
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, View, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, View, NSLayoutAttribute.CenterY, 1, 0),

                NSLayoutConstraint.Create(_noActivityView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_noActivityView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_noActivityView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_noActivityView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, View, NSLayoutAttribute.Bottom, 1, 0),

                NSLayoutConstraint.Create(_activityView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_activityView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_activityView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_activityView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, View, NSLayoutAttribute.Bottom, 1, 0)
            });
        }

        private void WireEvents()
        {
            _scope = new CompositeDisposable();
            
            // CombineLatest emits only after both flags have produced a value, then again whenever
            // either one changes, always carrying the latest pair.
            Observable.CombineLatest(new[]
                {
                    _activityViewModel.ObservableForPropertyValue(x => x.IsLoading),
                    _activityViewModel.ObservableForPropertyValue(x => x.IsBackingUp)
                })
                .Select((values) =>
                {
                    // Index 0 is IsLoading and index 1 is IsBackingUp, matching the order of the
                    // array above.
                    return (values[0], values[1]);
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => 
                { 
                    // Runs after ObserveOn has moved the pair to the main thread, which AppKit
                    // requires for changing views.
                    UpdateView(x.Item1, x.Item2);
                })
                .WithScope(_scope);
        }

        /// <summary>
        /// Loading wins over backing up: (true, true) shows only the spinner, (false, true) shows
        /// the activity view, and (false, false) shows the no-activity view, with exactly one pane
        /// visible in each branch.
        /// </summary>
        private void UpdateView(bool isLoading, bool isBackingUp)
        {
            if (isLoading)
            {
                _activityView.Hidden = true;
                _noActivityView.Hidden = true;
                _loadingIndicator.Hidden = false;
                _loadingIndicator.StartAnimation(this);
            }
            else if (isBackingUp)
            {
                _activityView.Hidden = false;
                _noActivityView.Hidden = true;
                _loadingIndicator.Hidden = true;
                _loadingIndicator.StopAnimation(this);
            }
            else
            {
                _activityView.Hidden = true;
                _noActivityView.Hidden = false;
                _loadingIndicator.Hidden = true;
                _loadingIndicator.StopAnimation(this);
            }
        }

        /// <summary>
        /// Views and the subscription are disposed only when disposing is true, but the fields are
        /// cleared in either case before the base cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                _loadingIndicator?.Dispose();
                _noActivityView?.Dispose();
                _activityView?.Dispose();

                _scope?.Dispose();
            }

            _loadingIndicator = null;
            _noActivityView = null;
            _activityView = null;
            _scope = null;

            base.Dispose(disposing);
        }
    }
}
