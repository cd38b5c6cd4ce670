/*
 * Hosts the first-run window's content: a footer strip with three fixed action buttons along the
 * bottom, and a page area above it that is swapped whenever the caller pushes a new state.
 * UpdateState sets each button's visibility, title and image from the current page's action
 * definitions. It then calls UpdatePage, which tears down the previous page view, its controller,
 * its subscriptions and its layout constraints before building and pinning the new one. Button
 * clicks are exposed as observables for a controller to route back to the view model, and Dispose
 * releases the footer, buttons, page and subscriptions.
 */
using System;
using System.Reactive;

using AppKit;
using CoreGraphics;

using JetBrains.Annotations;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.Utilities;
using Amazon.CloudDrive.UI.FtueWindow.Pages;

using NullGuard;

namespace Amazon.CloudDrive.UI.FtueWindow
{
    public class FtueView : NSView
    {
        /// <summary>
        /// Subscription to the Welcome page's learn-more click; disposed on every page change so a
        /// discarded page cannot keep invoking the command.
        /// </summary>
        private IDisposable _learnMoreSubscription;
        private IDisposable _learnMoreDriveDeprecation;

        /// <summary>
        /// Set only for the ConfigureAnyFolders page, whose view belongs to this controller; kept
        /// so it can be disposed when the page is replaced.
        /// </summary>
        private NSViewController _pageViewController;
        private NSView _pageView;
        /// <summary>
        /// Constraints that tie the current page to this view and fix the footer height; stored so
        /// UpdatePage can remove exactly this set before adding the next page's.
        /// </summary>
        private NSLayoutConstraint[] _pageViewConstraints;
        private NSView _footerView;

        private NSButton _primaryActionButton;
        private NSButton _secondaryActionButton;
        private NSButton _hyperlinkActionButton;

        /// <summary>
        /// Footer metrics: buttons are 40 high, sit 36 above the footer's bottom, and the outer
        /// buttons are inset 56 from the footer's sides.
        /// </summary>
        private const float ButtonHeight = 40f;
        private const float Margin = 36f;
        private const float Leading = 56f;

        /// <summary>
        /// Null only after Dispose clears the buttons; the constructor creates all three, so
        /// subscribing right after construction gets a live stream.
        /// </summary>
        [CanBeNull]
        public IObservable<Unit> OnPrimaryActionInvoked => _primaryActionButton?.AsObservable();
        [CanBeNull]
        public IObservable<Unit> OnSecondaryActionInvoked => _secondaryActionButton?.AsObservable();
        [CanBeNull]
        public IObservable<Unit> OnHyperlinkActionInvoked => _hyperlinkActionButton?.AsObservable();

        public FtueView()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Turned off so this view is sized purely by Auto Layout constraints rather than an
            // autoresizing mask.
            this.TranslatesAutoresizingMaskIntoConstraints = false;

            AddSubviews();
        }

        private void AddSubviews()
        {
            // The footer spans the full width at the bottom, but its height is not set here;
            // UpdatePage sets it to 112 for most pages and to 0 on Upsell.
            _footerView = new ClippedNSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_footerView)
            };
            _footerView.SetBackgroundColor(Theme.Colors.Background.GetNSColor());

            _primaryActionButton = new CapsuleButtonPrimary();
            _primaryActionButton.SetIdentifier($"{nameof(FtueView)}_FooterPrimary_Button");

            _secondaryActionButton = new CapsuleButtonSecondary();
            _secondaryActionButton.SetIdentifier($"{nameof(FtueView)}_FooterSecondary_Button");

            // The title starts empty; UpdateState fills it from the page's hyperlink action.
            _hyperlinkActionButton = DriveButton.HyperlinkButton(string.Empty, 15);
            _hyperlinkActionButton.SetIdentifier($"{nameof(FtueView)}_FooterHyperLink_Button");

            _footerView.AddSubview(_primaryActionButton);
            _footerView.AddSubview(_secondaryActionButton);
            _footerView.AddSubview(_hyperlinkActionButton);

            AddSubview(_footerView);

            // The primary button sits at the bottom right, the secondary is placed 36 points to
            // its left, and the hyperlink is pinned to the bottom left. The primary keeps at least
            // 120 width, so short titles still give a usable capsule.
            AddConstraints(new[] {
                _footerView.SameLeadingAs(this),
                _footerView.SameBottomAs(this),
                _footerView.SameTrailingAs(this),

                _primaryActionButton.WithHeight(ButtonHeight),
                _primaryActionButton.SameTrailingAs(_footerView).Plus(-Leading),
                _primaryActionButton.SameBottomAs(_footerView).Plus(-Margin),
                _primaryActionButton.WithWidth(120).OrGreaterThan(),

                _secondaryActionButton.WithHeight(ButtonHeight),
                _secondaryActionButton.ToTheLeftOf(_primaryActionButton).Plus(-Margin),
                _secondaryActionButton.SameBottomAs(_footerView).Plus(-Margin),

                _hyperlinkActionButton.WithHeight(ButtonHeight),
                _hyperlinkActionButton.SameLeadingAs(_footerView).Plus(Leading),
                _hyperlinkActionButton.SameBottomAs(_footerView).Plus(-Margin)
            });
        }

        private void UpdatePage (FtueWindowViewModel vm)
        {
            // The old constraints are removed first so that only one page's set is ever installed.
            // The footer-height constraint is part of that set, so each call replaces it instead
            // of adding a conflicting second height.
            if (_pageViewConstraints != null)
            {
                RemoveConstraints(_pageViewConstraints);
            }

            // Drop the old page's click subscriptions before the new page is built; both fields
            // are disposed no matter which page set them.
            _learnMoreSubscription?.Dispose();
            _learnMoreDriveDeprecation?.Dispose();

            _pageViewConstraints = null;

            _pageView?.RemoveFromSuperview();
            _pageView?.Dispose();
            _pageView = null;

            // Disposed only after its view has been taken out of the hierarchy.
            _pageViewController?.Dispose();
            _pageViewController = null;

            // Each case leaves _pageView holding the new page. Only Welcome and BulkDownload wire
            // a learn-more subscription, and only ConfigureAnyFolders creates a view controller.
            switch (vm.State.Page)
            {
                case FtuePage.Welcome:
                    var welcomePage = new WelcomePage();

                    _learnMoreSubscription = welcomePage.OnLearnMoreClicked.Subscribe(_ => {
                        vm.LearnMoreAboutPhotosCommand.Execute(null);
                    });

                    _pageView = welcomePage;
                    break;

                case FtuePage.ConfigureAnyFolders:
                    _pageViewController = new ConfigureAnyFoldersPageViewController (vm.FtueFolderListViewModel);
                    _pageView = _pageViewController.View;
                    break;

                case FtuePage.BulkDownload:
                    var bulkDownloadPage = new BulkDownloadPage();

                    _learnMoreDriveDeprecation = bulkDownloadPage.OnLearnMoreClicked.Subscribe(_ =>
                    {
                        vm.LearnMoreAboutDriveDeprecationCommand.Execute(null);
                    });

                    _pageView = bulkDownloadPage;
                    break;

                case FtuePage.Upsell:
                    var upsellPage = new UpsellPage(vm.UpsellWindowViewModel);

                    _pageView = upsellPage;

                    // Upsell shrinks the window in place to 650 by 502, keeping its origin, then
                    // recenters it. This needs the view to already be inside a window.
                    this.Window.SetFrame(new CGRect(this.Window.Frame.X, this.Window.Frame.Y, 650, 502), true);
                    this.Window.Center();
                    break;
            }

            AddSubview(_pageView);

            // Upsell gets a zero-height footer, so the page fills the whole view and the footer
            // buttons take no space; every other page reserves 112 points for the footer.
            var footerViewHeight = vm.State.Page == FtuePage.Upsell ? 0 : 112f;

            _pageViewConstraints = new[] {
                _pageView.SameTopAs(this),
                _pageView.SameLeadingAs(this),
                _pageView.Above(_footerView),
                _pageView.SameTrailingAs(this),

                _footerView.WithHeight(footerViewHeight)
            };
            AddConstraints(_pageViewConstraints);
        }

        public void UpdateState (FtueWindowViewModel vm)
        {
            if (vm == null) throw new ArgumentNullException(nameof(vm));

            // The current page's entry in Pages supplies up to three actions. A null action hides
            // its button; otherwise the title falls back to empty and an image is looked up only
            // when a name is given.
            var primaryAction = vm.State.Pages[vm.State.Page].PrimaryAction;
            var secondaryAction = vm.State.Pages[vm.State.Page].SecondaryAction;
            var hyperlinkAction = vm.State.Pages[vm.State.Page].HyperlinkAction;

            if (primaryAction == null)
            {
                _primaryActionButton.Hidden = true;
            }
            else
            {
                _primaryActionButton.Hidden = false;
                _primaryActionButton.Title = primaryAction.ActionString ?? string.Empty;
                _primaryActionButton.Image = string.IsNullOrEmpty(primaryAction.ActionImageName)
                    ? null : NSImage.ImageNamed(primaryAction.ActionImageName);
            }

            if (secondaryAction == null)
            {
                _secondaryActionButton.Hidden = true;
            }
            else
            {
                _secondaryActionButton.Hidden = false;
                _secondaryActionButton.Title = secondaryAction.ActionString ?? string.Empty;
                _secondaryActionButton.Image = string.IsNullOrEmpty(secondaryAction.ActionImageName)
                    ? null : NSImage.ImageNamed(secondaryAction.ActionImageName);
            }

            if (hyperlinkAction == null)
            {
                _hyperlinkActionButton.Hidden = true;
            }
            else
            {
                _hyperlinkActionButton.Hidden = false;
                _hyperlinkActionButton.Title = hyperlinkAction.ActionString ?? string.Empty;
                _hyperlinkActionButton.Image = string.IsNullOrEmpty(hyperlinkAction.ActionImageName)
                    ? null : NSImage.ImageNamed(hyperlinkAction.ActionImageName);
            }

            // Page content is rebuilt last, after the footer buttons already reflect the new page.
            UpdatePage(vm);
        }

        /// <summary>
        /// Releases the subscriptions, page, footer, buttons and any page controller. It then
        /// clears every field whether or not disposing is true, so the click observables return
        /// null afterwards.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            if (disposing)
            {
                _learnMoreSubscription?.Dispose();
                _learnMoreDriveDeprecation?.Dispose();

                _pageView?.RemoveFromSuperview();
                _pageView?.Dispose();
                _footerView?.RemoveAllSubviews();
                _footerView?.Dispose();
                _primaryActionButton?.Dispose();
                _secondaryActionButton?.Dispose();
                _hyperlinkActionButton?.Dispose();
                _pageViewController?.Dispose();
            }

            _learnMoreSubscription = null;
            _learnMoreDriveDeprecation = null;
            _footerView = null;
            _hyperlinkActionButton = null;
            _primaryActionButton = null;
            _secondaryActionButton = null;
            _pageView = null;
            _pageViewController = null;

            base.Dispose(disposing);
        }
    }
}
