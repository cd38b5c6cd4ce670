/*
 * Shows release notes as a web page inside a fixed 640 by 570 view. A spinner turns while the page
 * loads, and a bottom bar holds a close button under a one-point divider. The constructor builds
 * the subviews, then the constraints, then the event wiring, and starts loading the page from the
 * view model's URI. Pressing close does not close anything itself; it publishes a
 * CloseReleaseNotesWindowIntent on the event service. The close-button subscription lives in
 * _scope and ends when the view is disposed.
 */
using System;
using System.Reactive.Disposables;
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.Utilities;
using Foundation;
using JetBrains.Annotations;
using WebKit;

namespace Amazon.CloudDrive.UI.ReleaseNotesWindow
{
    public class ReleaseNotesView : WebView
    {
        private readonly ReleaseNotesViewModel _viewModel;
        private NSProgressIndicator _loadingSpinner;
        private readonly CompositeDisposable _scope;
        private NSView _bottomContainerView;
        private NSButton _closeButton;
        private IEventService _eventService;
        private NSBox _divider;
        /// <summary>
        /// Used both for the bar's height constraint and for the page's bottom scroll inset, so the
        /// last lines of the page can scroll clear of the bar.
        /// </summary>
        private readonly nfloat _bottomContainerHeight;

        public ReleaseNotesView([NotNull] ReleaseNotesViewModel viewModel,
            [NotNull] IEventService eventService)
        {
            // Assigned before Initialize because both the constraints and the load-committed
            // handler read it.
            _bottomContainerHeight = 40;
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            _scope = new CompositeDisposable();

            Initialize();
        }

        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;

            // Subviews must be in the hierarchy before constraints can relate them, and the close
            // button must exist before WireEvents subscribes to it.
            CreateAndAddViews();
            CreateConstraints();
            WireEvents();

            WantsLayer = true;
            // The null-forgiving operator relies on WantsLayer being set on the line above, which
            // gives the view a backing layer.
            Layer!.BackgroundColor = UIExtensions.BackgroundColor.CGColor;
            CanDrawSubviewsIntoLayer = true;
        }

        private void CreateAndAddViews()
        {
            _loadingSpinner = new NSProgressIndicator()
            {
                Identifier = nameof(_loadingSpinner),
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning,
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            _divider = UIExtensions.NewDivider();

            _closeButton = new CapsuleButtonTertiary(Strings.clouddrive_desktop_releasenotes_close);
            _closeButton.SetIdentifier("ReleaseNotesView_Close_Button");

            _bottomContainerView = new NSView()
            {
                Identifier = nameof(_bottomContainerView),
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true
            };
            _bottomContainerView.SetBackgroundColor(UIExtensions.BackgroundColor);

            _bottomContainerView.AddSubview(_closeButton);

            AddSubview(_loadingSpinner);
            AddSubview(_divider);
            AddSubview(_bottomContainerView);

            // The spinner turns from construction until the first committed load; because
            // IsDisplayedWhenStopped is false, it disappears once stopped.
            _loadingSpinner.StartAnimation(null);

            CommitedLoad += (_, _) =>
            {
                _loadingSpinner.StopAnimation(this);
                // By the time the load commits, the document view exists. A 40-point bottom inset
                // keeps the final content scrollable above the bar, and overlay scrollers draw
                // over the page.
                MainFrame.FrameView.DocumentView.EnclosingScrollView.ContentInsets =
                    new NSEdgeInsets(0, 0, _bottomContainerHeight, 0);
                MainFrame.FrameView.DocumentView.EnclosingScrollView.ScrollerStyle = NSScrollerStyle.Overlay;
            };
            // Revalidates any cached copy with the server before using it, and gives up after a
            // 30-second timeout.
            var request =
                new NSUrlRequest(new NSUrl(_viewModel.ReleaseNotesUri.AbsoluteUri),
                    NSUrlRequestCachePolicy.ReloadRevalidatingCacheData, 30);
            MainFrame.LoadRequest(request);
        }

        private void CreateConstraints()
        {
            // Fixes the view at 640 by 570 points. The close button sits 10 points in from the
            // bar's trailing edge, and the divider sits directly on top of the bar.
            AddConstraints(
                this.WithWidth(640),
                this.WithHeight(570),
                _loadingSpinner.CenteredHorizontally(this),
                _loadingSpinner.CenteredVertically(this),
                _closeButton.SameTrailingAs(_bottomContainerView).Plus(-10),
                _closeButton.CenteredVertically(_bottomContainerView),

                _divider.WithHeight(1),
                _divider.SameTrailingAs(this),
                _divider.SameLeadingAs(this),
                _divider.Above(_bottomContainerView),

                _bottomContainerView.SameLeadingAs(this),
                _bottomContainerView.SameBottomAs(this),
                _bottomContainerView.SameTrailingAs(this),
                _bottomContainerView.WithHeight(_bottomContainerHeight)
            );
        }

        private void WireEvents()
        {
            // Every click publishes a new intent; the subscription is added to _scope, so
            // disposing the view stops it.
            _closeButton.AsObservable().Subscribe((_) =>
                _eventService.Publish(new CloseReleaseNotesWindowIntent())
            ).WithScope(_scope);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _loadingSpinner?.Dispose();
                _loadingSpinner = null;
                _closeButton?.Dispose();
                _divider?.Dispose();
                _bottomContainerView?.Dispose();
                // Disposing _scope ends the close-button subscription; only the spinner field is
                // also set to null.
                _scope.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
