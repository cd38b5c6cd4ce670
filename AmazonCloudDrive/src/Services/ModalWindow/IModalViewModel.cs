/*
 * View model for a full modal with a title, subtitle, link, primary and dismiss buttons, a dismiss
 * checkbox, a re-show interval in days, and an async check of whether to show it.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.ModalWindow
{
    public interface IModalViewModel
    {
        string ModalViewGuid { get; }
        /// <summary>
        /// May be null.
        /// </summary>
        [CanBeNull]
        string WeblabName { get; }
        int NumDaysBeforeShowingAgain { get; }

        ImageType ImageType { get; }
        string Title { get; }
        string SubTitle { get; }
        string HyperLinkTitle { get; }
        CloudDriveLink HyperLink { get; }
        string PrimaryButtonText { get; }
        string DismissButtonText { get; }

        /// <summary>
        /// The only settable member of this view model.
        /// </summary>
        bool IsDismissChecked { get; set; }

        Task<bool> ShouldShowModal();

        void PrimaryButtonClick();
    }
}
