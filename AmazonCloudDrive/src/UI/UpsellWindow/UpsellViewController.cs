/*
 * Controller whose view is an UpsellInfoView built for the given view model.
 */
using System;
using AppKit;
using Foundation;

namespace Amazon.CloudDrive.UI.UpsellWindow
{
    [Register("UpsellViewController")]
    public class UpsellViewController : NSViewController
    {
        public UpsellViewController(UpsellWindowViewModel viewModel) : base()
        {
            if(viewModel == null) throw new ArgumentNullException(nameof(viewModel));
            View = new UpsellInfoView(viewModel);
        }

        /// <summary>
        /// Forwards to the view; the cast throws if View was replaced with another type.
        /// </summary>
        public void LoadRequest()
        {
            ((UpsellInfoView)View).LoadRequest();
        }
    }
}
