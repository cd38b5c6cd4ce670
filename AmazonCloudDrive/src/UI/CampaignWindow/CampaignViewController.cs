/*
 * Makes a CampaignView built from the given view model the controller's view and exposes it again
 * through View, typed as CampaignView; loading starts only when LoadRequest is called on that
 * view.
 */
using System;
using AppKit;
using Foundation;
using Splat;

namespace Amazon.CloudDrive.UI.CampaignWindow
{
    public class CampaignViewController : NSViewController
    {
        public CampaignViewController(CampaignViewModel viewModel)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel), "[NullGuard] viewModel is null.");

            base.View = new CampaignView(viewModel);
            Initialize();
        }

        protected void Initialize()
        {
        }

        public new CampaignView View
        {
            get { return (CampaignView)base.View; }
        }
    }
}
