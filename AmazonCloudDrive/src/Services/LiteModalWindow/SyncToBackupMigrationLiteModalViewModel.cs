/*
 * Fills the lite modal base for the sync-to-backup migration dialog. It uses a fixed identifier,
 * the photos image, title and link text from string resources, and a send-feedback link. Each
 * primary-button click counts one business metric.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.UI;

namespace Amazon.CloudDrive.Services.LiteModalWindow
{
    public sealed class SyncToBackupMigrationLiteModalViewModel : BaseLiteModalViewModel
    {
        public override string LiteModalViewGuid
        {
            // This fixed identifier also tags the click metric below, so changing it splits the
            // metric history.
            get { return "SyncToBackupMigration_LiteModalDialog"; }
        }

        public override ImageType ImageType
        {
            get { return ImageType.Photos; }
        }

        public override string Title
        {
            get { return Resources.Strings.clouddrive_desktop_synctobackupmigration_fail_title; }
        }

        public override string HyperLinkTitle
        {
            get { return Resources.Strings.clouddrive_desktop_synctobackupmigration_failure_dialog_feedback_text; }
        }

        public override Helpers.CloudDriveLink HyperLink
        {
            get { return Helpers.CloudDriveLink.GetLinkForSendFeedback(); }
        }

        protected override void OnPrimaryButtonClick()
        {
            // Logged before the base class closes the view, with the dialog identifier and a
            // "LiteModalView" category.
            App.AddBusinessMetric(BusinessMetrics.PrimaryButtonClicked, 1, LiteModalViewGuid, "LiteModalView");
        }
    }
}
