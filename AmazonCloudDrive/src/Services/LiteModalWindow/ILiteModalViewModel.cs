/*
 * View model for a light modal with an id, an image, a title, a link and one primary button, plus
 * an OnModalClose event.
 */
using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI;

namespace Amazon.CloudDrive.Services.LiteModalWindow
{
    public interface ILiteModalViewModel
    {
        string LiteModalViewGuid { get; }
        ImageType ImageType { get; }
        string Title { get; }
        string HyperLinkTitle { get; }
        CloudDriveLink HyperLink { get; }
        string PrimaryButtonText { get; }

        event EventHandler OnModalClose;
        void PrimaryButtonClick();
    }
}
