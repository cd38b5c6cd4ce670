/*
 * A page that fills its bounds with an upsell info view, hands that view the view model and starts
 * its request while the page is being built. Construction also records one screen-view business
 * metric for each page instance.
 */
using System;
using AppKit;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.UpsellWindow;
using NullGuard;

namespace Amazon.CloudDrive.UI.FtueWindow.Pages
{
    public class UpsellPage : NSView
    {
        /// <summary>
        /// Kept only to hand to the info view.
        /// </summary>
        private UpsellWindowViewModel _upsellWindowViewModel;
        private UpsellInfoView _pageView;

        public UpsellPage([AllowNull] UpsellWindowViewModel upsellWindowViewModel)
        {
            if (upsellWindowViewModel == null)
            {
                throw new ArgumentNullException("upsellWindowViewModel", "[NullGuard] upsellWindowViewModel is null.");
            }

            TranslatesAutoresizingMaskIntoConstraints = false;
            this.SetBackgroundColor(UIExtensions.BackgroundColor);
            _upsellWindowViewModel = upsellWindowViewModel;
            AddSubviews();

            // Sent from the constructor, so it counts each page created, whether or not it is ever
            // shown.
            App.AddBusinessMetric(BusinessMetrics.ScreenView, 1, FtueWindowViewModel.EventTag, BusinessMetrics.UpgradeStorageWebView.ToString());
        }

        private void AddSubviews()
        {
            _pageView = new UpsellInfoView(_upsellWindowViewModel);

            AddSubview(_pageView);

            // Pinned to all four edges with zero offsets, so the info view always takes the page's
            // full size.
            AddConstraints(
                NSLayoutConstraint.Create(_pageView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1.0f, 0),
                NSLayoutConstraint.Create(_pageView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1.0f, 0),
                NSLayoutConstraint.Create(_pageView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1.0f, 0),
                NSLayoutConstraint.Create(_pageView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1.0f, 0)
            );

            // Called after the view is added and constrained, so loading starts during
            // construction.
            _pageView.LoadRequest();
        }
    }
}
