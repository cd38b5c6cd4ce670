/*
 * Base view model for a lite modal dialog. Subclasses supply its identifier, image, title and
 * link. The primary button runs the subclass hook and then raises OnModalClose, with no dismiss
 * checkbox and no stored setting.
 */
using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI;

namespace Amazon.CloudDrive.Services.LiteModalWindow
{
    public abstract class BaseLiteModalViewModel : ReactiveLiteObject, ILiteModalViewModel
    {
        public abstract string LiteModalViewGuid { get; }

        public abstract ImageType ImageType { get; }

        public abstract string Title { get; }

        public abstract string HyperLinkTitle { get; }

        public abstract CloudDriveLink HyperLink { get; }

        public virtual string PrimaryButtonText => Resources.Strings.clouddrive_desktop_photoslibrary_dialog_okbutton;

        public void PrimaryButtonClick()
        {
            // The subclass hook runs before OnModalClose fires, so its work happens while
            // listeners still see the dialog as open.
            OnPrimaryButtonClick();
            CloseView();
        }

        protected abstract void OnPrimaryButtonClick();
        public event EventHandler OnModalClose;

        private void CloseView()
        {
            OnModalClose?.Invoke(this, EventArgs.Empty);
        }
    }
}
