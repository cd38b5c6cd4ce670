using Foundation;
using System.CodeDom.Compiler;
using AppKit;

namespace Amazon.CloudDrive.UI.OnboardingWindow.Controllers
{
	[Register ("OnboardingEducationViewController")]
	partial class OnboardingEducationViewController
	{
		[Outlet]
		NSView BackupCompleteView { get; set; }

		[Outlet]
		NSTextField BackupDriveOnlineLabel { get; set; }

		[Outlet]
		NSTextField BackupPreferencesLabel { get; set; }

		[Outlet]
		NSTextField BackupSettingsLabel { get; set; }

		[Outlet]
		NSTextField Header { get; set; }

		[Outlet]
		Amazon.CloudDrive.UI.OnboardingWindow.OnboardingButton NextButton { get; set; }

		[Outlet]
		NSTextField SyncBackupSettingsLabel { get; set; }

		[Outlet]
		NSView SyncCompleteView { get; set; }

		[Outlet]
		NSTextField SyncDriveOnlineLabel { get; set; }

		[Outlet]
		NSTextField SyncFolderLabel { get; set; }

		[Outlet]
		NSTextField SyncPreferencesLabel { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (Header != null) {
				Header.Dispose ();
				Header = null;
			}

			if (SyncCompleteView != null) {
				SyncCompleteView.Dispose ();
				SyncCompleteView = null;
			}

			if (SyncFolderLabel != null) {
				SyncFolderLabel.Dispose ();
				SyncFolderLabel = null;
			}

			if (SyncPreferencesLabel != null) {
				SyncPreferencesLabel.Dispose ();
				SyncPreferencesLabel = null;
			}

			if (SyncDriveOnlineLabel != null) {
				SyncDriveOnlineLabel.Dispose ();
				SyncDriveOnlineLabel = null;
			}

			if (SyncBackupSettingsLabel != null) {
				SyncBackupSettingsLabel.Dispose ();
				SyncBackupSettingsLabel = null;
			}

			if (BackupCompleteView != null) {
				BackupCompleteView.Dispose ();
				BackupCompleteView = null;
			}

			if (BackupSettingsLabel != null) {
				BackupSettingsLabel.Dispose ();
				BackupSettingsLabel = null;
			}

			if (BackupDriveOnlineLabel != null) {
				BackupDriveOnlineLabel.Dispose ();
				BackupDriveOnlineLabel = null;
			}

			if (BackupPreferencesLabel != null) {
				BackupPreferencesLabel.Dispose ();
				BackupPreferencesLabel = null;
			}

			if (NextButton != null) {
				NextButton.Dispose ();
				NextButton = null;
			}
		}
	}
}
