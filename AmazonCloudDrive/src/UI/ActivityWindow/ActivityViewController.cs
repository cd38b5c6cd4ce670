/*
 * Lays out the activity panel as a vertical stack (processing header, processing table, waiting
 * header, waiting table) and keeps it in step with an ActivityViewModel. Clicking a header runs
 * the view model's ChangeActivityDisplayModeCommand. The resulting ActivityDisplayMode change
 * comes back through an observable to UpdateView, which activates one header and shows only that
 * header's table. Changes to either remaining count rewrite both headers' info text. Views are
 * built before events are wired because the subscriptions use the header views, and every
 * subscription lives in _scope until Dispose.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Collections.Generic;
using AppKit;
using ReactiveUI;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.ActivityWindow
{
    public class ActivityViewController : NSViewController
    {
        readonly ActivityViewModel _activityViewModel;
        /// <summary>
        /// Created in WireEvents; holds every subscription so all of them end together in Dispose.
        /// </summary>
        CompositeDisposable _scope;

        NSStackView _activityStackView;
        ActivityToggleButtonView _processingItemsToggleButtonView;
        /// <summary>
        /// Only the root view of each table controller is kept; the controllers themselves are
        /// locals in CreateAndAddViews.
        /// </summary>
        NSView _processingItemsTableView;
        ActivityToggleButtonView _waitingItemsToggleButtonView;
        NSView _waitingItemsTableView;

        public ActivityViewController(ActivityViewModel activityViewModel)
        {
            activityViewModel.AssertNotNull(nameof(activityViewModel));

            _activityViewModel = activityViewModel;
            Initialize();
        }

        void Initialize()
        {
            View = new NSView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(ActivityViewController),
            };

            CreateAndAddViews();
            WireEvents();
        }

        void CreateAndAddViews()
        {
            _activityStackView = new NSStackView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Spacing = 0,
                Identifier = "_activityStackView",
            };

            _processingItemsToggleButtonView = new ActivityToggleButtonView()
            {
                HeaderText = Strings.clouddrive_desktop_activitywindow_processingitems_title,
                Identifier = "_processingItemsToggleButtonView",
            };

            var processingItemsTableViewController = new ActivityItemsTableViewController(_activityViewModel.ProcessingItems);
            _processingItemsTableView = processingItemsTableViewController.View;

            _waitingItemsToggleButtonView = new ActivityToggleButtonView()
            {
                HeaderText = Strings.clouddrive_desktop_activitywindow_waitingitems_title,
                Identifier = "_waitingItemsToggleButtonView",
            };

            var waitingItemsTableViewController = new ActivityItemsTableViewController(_activityViewModel.WaitingItems);
            _waitingItemsTableView = waitingItemsTableViewController.View;

            // The array order is the top-to-bottom order in the stack, with each header directly
            // above its own table.
            _activityStackView.SetViews(new[] { _processingItemsToggleButtonView, _processingItemsTableView, _waitingItemsToggleButtonView, _waitingItemsTableView }, NSStackViewGravity.Top);
            View.AddSubview(_activityStackView);
            // The stack fills the root view. Both headers are fixed at 41 points high, and the
            // tables get no height constraint here.
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_activityStackView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_activityStackView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_activityStackView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_activityStackView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, View, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_processingItemsToggleButtonView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 41),
                NSLayoutConstraint.Create(_waitingItemsToggleButtonView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 41),
            });

            // Starts in processing mode, so the panel has a valid layout before the view model
            // reports any value.
            UpdateView(ActivityDisplayMode.Processing);
        }

        void WireEvents()
        {
            _scope = new CompositeDisposable();

            // Mode changes are moved to the main thread because UpdateView changes AppKit views.
            _activityViewModel.ObservableForPropertyValue(x => x.ActivityDisplayMode)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(UpdateView)
                .WithScope(_scope);

            // CombineLatest emits only after both counts have produced a value, and then on each
            // change to either. The combined list is ignored, because UpdateStatsView reads the
            // counts and byte sizes from the view model at that moment.
            _activityViewModel.ObservableForPropertyValue(x => x.ProcessingItemsRemainingCount)
                .CombineLatest
                (
                    _activityViewModel.ObservableForPropertyValue(x => x.WaitingItemsRemainingCount),
                    (processingCount, waiting) => new List<int> { processingCount, waiting }
                )
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    UpdateStatsView();
                })
                .WithScope(_scope);

            // Each header maps to one fixed mode, so clicking the header that is already active
            // runs the command with the current mode.
            _waitingItemsToggleButtonView.Clicked.AsObservable()
                .Subscribe(_ =>
                {
                    _activityViewModel.ChangeActivityDisplayModeCommand.Execute(ActivityDisplayMode.Waiting);
                })
                .WithScope(_scope);

            _processingItemsToggleButtonView.Clicked.AsObservable()
                .Subscribe(_ =>
                {
                    _activityViewModel.ChangeActivityDisplayModeCommand.Execute(ActivityDisplayMode.Processing);
                })
                .WithScope(_scope);
        }

        void UpdateStatsView()
        {
            // When items remain, the count and the FileSize text of the remaining bytes fill the
            // format placeholders in that order. When the count is zero or less, the info text is
            // empty.
            _processingItemsToggleButtonView.InfoText = (_activityViewModel.ProcessingItemsRemainingCount > 0) ?
                string.Format(Strings.clouddrive_desktop_activitywindow_remaining_items_format, _activityViewModel.ProcessingItemsRemainingCount, new FileSize(_activityViewModel.ProcessingItemsRemainingSizeInBytes).ToString()) :
                string.Empty;

            _waitingItemsToggleButtonView.InfoText = (_activityViewModel.WaitingItemsRemainingCount > 0) ?
                string.Format(Strings.clouddrive_desktop_activitywindow_remaining_items_format, _activityViewModel.WaitingItemsRemainingCount, new FileSize(_activityViewModel.WaitingItemsRemainingSizeInBytes).ToString()) :
                string.Empty;
        }

        void UpdateView(ActivityDisplayMode displayMode)
        {
            // Visibility priority 1000 keeps a table shown, and 0 hides it entirely. Any mode
            // other than these two leaves the views unchanged, but still lays out.
            switch (displayMode) {
                case ActivityDisplayMode.Processing:
                    _processingItemsToggleButtonView.Activate();
                    _waitingItemsToggleButtonView.Deactivate();
                    _activityStackView.SetVisibilityPriority(1000f, _processingItemsTableView);
                    _activityStackView.SetVisibilityPriority(0, _waitingItemsTableView);
                    break;

                case ActivityDisplayMode.Waiting:
                    _waitingItemsToggleButtonView.Activate();
                    _processingItemsToggleButtonView.Deactivate();
                    _activityStackView.SetVisibilityPriority(1000f, _waitingItemsTableView);
                    _activityStackView.SetVisibilityPriority(0, _processingItemsTableView);
                    break;
            }

            // Forces layout straight away so the hidden and shown tables take effect at once.
            View.LayoutSubtreeIfNeeded();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The subscriptions are disposed first, so no late notification reaches UpdateView
                // or UpdateStatsView while the views are being disposed.
                _scope?.Dispose();
                _activityStackView?.Dispose();
                _processingItemsToggleButtonView?.Dispose();
                _processingItemsTableView?.Dispose();
                _waitingItemsToggleButtonView?.Dispose();
                _waitingItemsTableView?.Dispose();
            }

            _scope = null;
            _activityStackView = null;
            _processingItemsToggleButtonView = null;
            _processingItemsTableView = null;
            _waitingItemsToggleButtonView = null;
            _waitingItemsTableView = null;

            base.Dispose(disposing);
        }
    }
}
