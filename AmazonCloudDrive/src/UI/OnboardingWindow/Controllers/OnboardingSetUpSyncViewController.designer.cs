using Foundation;
using System.CodeDom.Compiler;
using AppKit;
using Amazon.CloudDrive.UI.Controls;

namespace Amazon.CloudDrive.UI.OnboardingWindow.Controllers
{
	[Register ("OnboardingSetUpSyncViewController")]
	partial class OnboardingSetUpSyncViewController
	{
		[Outlet]
		DriveButton ChooseSelectiveSyncFoldersButton { get; set; }

		[Outlet]
		NSTextField Header { get; set; }

		[Outlet]
		DriveButton NextButton { get; set; }

		[Outlet]
		NSTextField SelectiveSyncLabel { get; set; }

		[Outlet]
		NSTextField Subheader { get; set; }

		[Outlet]
		NSTextField SyncFolderLabel { get; set; }

		[Outlet]
		NSPopUpButton SyncFolderPopUpButton { get; set; }

		[Outlet]
		NSView SyncSettingsContainer { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (ChooseSelectiveSyncFoldersButton != null) {
				ChooseSelectiveSyncFoldersButton.Dispose ();
				ChooseSelectiveSyncFoldersButton = null;
			}

			if (Header != null) {
				Header.Dispose ();
				Header = null;
			}

			if (NextButton != null) {
				NextButton.Dispose ();
				NextButton = null;
			}

			if (SelectiveSyncLabel != null) {
				SelectiveSyncLabel.Dispose ();
				SelectiveSyncLabel = null;
			}

			if (Subheader != null) {
				Subheader.Dispose ();
				Subheader = null;
			}

			if (SyncFolderLabel != null) {
				SyncFolderLabel.Dispose ();
				SyncFolderLabel = null;
			}

			if (SyncFolderPopUpButton != null) {
				SyncFolderPopUpButton.Dispose ();
				SyncFolderPopUpButton = null;
			}

			if (SyncSettingsContainer != null) {
				SyncSettingsContainer.Dispose ();
				SyncSettingsContainer = null;
			}
		}
	}
}
