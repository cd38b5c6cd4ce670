/*
 * Drives the onboarding screen where the user picks selective-sync folders and the sync folder
 * location. LoadView styles the settings box, sets localized texts and builds a three-entry
 * pop-up: an item showing where the sync folder lives, a separator, and an Other entry. The
 * location item follows the view model's SyncFolderPath. Choosing Other publishes
 * ChooseSyncFolderIntent and snaps the selection back, so a new folder shows up only through that
 * path property. All subscriptions are held in one CompositeDisposable that Dispose releases.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.Intents.Onboarding;
using Amazon.CloudDrive.UI.SelectiveSync;
using Foundation;
using Splat;

namespace Amazon.CloudDrive.UI.OnboardingWindow.Controllers
{
    public partial class OnboardingSetUpSyncViewController : NSViewController
    {
        private OnboardingViewModel _onboardingViewModel;
        private CompositeDisposable _scope;
        private NSMenuItem _syncFolderLocationItem;
        private NSMenuItem _otherItem;

        #region Constructors

        // Called when created from unmanaged code
        public OnboardingSetUpSyncViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public OnboardingSetUpSyncViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public OnboardingSetUpSyncViewController() : base("OnboardingSetUpSyncView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
            // Every constructor calls this, so the view model and scope exist before both LoadView
            // and Dispose run.
            _onboardingViewModel = Locator.Current.GetService<OnboardingViewModel>();
            _scope = new CompositeDisposable();
        }

        #endregion

        public override void LoadView()
        {
            base.LoadView();

            var syncVm = _onboardingViewModel.SyncPage;

            // WantsLayer gives the view a backing layer, and the Layer settings below depend on
            // it.
            SyncSettingsContainer.WantsLayer = true;
            SyncSettingsContainer.CanDrawSubviewsIntoLayer     = true;
            SyncSettingsContainer.Layer.BorderWidth            = 3f;
            SyncSettingsContainer.Layer.CornerRadius           = 2;
            SyncSettingsContainer.Layer.BorderColor            = Theme.Colors.Secondary3.GetNSColor().CGColor;

            Header.StringValue     = Strings.clouddrive_desktop_onboarding_setupsync_title;
            Subheader.StringValue  = Strings.clouddrive_desktop_onboarding_setupsync_subtitle;

            SelectiveSyncLabel.StringValue = Strings.clouddrive_desktop_onboarding_setupsync_choose_amazondrive_folders_title;
            ChooseSelectiveSyncFoldersButton.Title = Strings.clouddrive_desktop_onboarding_setupsync_choose_amazondrive_folders_button;
            // A click publishes an intent to open the selective sync window, tagged as coming from
            // onboarding and carrying the sync page's own selective sync view model.
            ChooseSelectiveSyncFoldersButton.AsObservable()
                                            .PublishIntent(() => new ShowSelectiveSyncWindowIntent(SelectiveSyncWindowSource.Onboarding, syncVm.SelectiveSyncWindowViewModel))
                                            .WithScope(_scope);

            SyncFolderLabel.StringValue    = Strings.clouddrive_desktop_onboarding_setupsync_choose_sync_folder_title;
            _syncFolderLocationItem = new NSMenuItem();
            _otherItem              = new NSMenuItem(Strings.clouddrive_desktop_onboarding_setupsync_otheritem_title);
            // Clearing first drops any items the interface file added, so the menu holds exactly
            // the location item, a separator and Other, in that order.
            SyncFolderPopUpButton.RemoveAllItems();
            SyncFolderPopUpButton.Menu.AddItem(_syncFolderLocationItem);
            SyncFolderPopUpButton.Menu.AddItem(NSMenuItem.SeparatorItem);
            SyncFolderPopUpButton.Menu.AddItem(_otherItem);
            // StartWith emits the current path at once, so the location item is filled before the
            // first change notification arrives.
            syncVm.ObservableForPropertyValue(vm => vm.SyncFolderPath)
                  .StartWith(syncVm.SyncFolderPath)
                  .Subscribe(UpdateSyncFolderPath)
                  .WithScope(_scope);

            NextButton.Title        = Strings.clouddrive_desktop_onboarding_startsync;
            NextButton.AsObservable().Subscribe(x => _onboardingViewModel.NextCommand.Execute(1)).WithScope(_scope);

            // Only a selection of Other acts here; choosing the location item does nothing.
            SyncFolderPopUpButton.AsObservable()
                                 .Where(_=> SyncFolderPopUpButton.SelectedItem == _otherItem)
                                 .Subscribe(_ =>
                                  {
                                      App.EventService.Publish(new ChooseSyncFolderIntent());
                                      // Reselecting the location item stops Other from staying
                                      // shown as the current selection.
                                      SyncFolderPopUpButton.SelectItem(_syncFolderLocationItem);
                                 }).WithScope(_scope);

            SetIdentifiers();
        }

        /// <summary>
        /// Sets a fixed identifier string on each control, independent of the localized text the
        /// control shows.
        /// </summary>
        private void SetIdentifiers()
        {
            SyncSettingsContainer.SetIdentifier("SyncOnboardingView");
            Header.SetIdentifier("SyncOnboardingView_Header_Text");
            Subheader.SetIdentifier("SyncOnboardingView_Subheader_Text");

            SelectiveSyncLabel.SetIdentifier("SyncOnboardingView_SelectiveSyncLabel_Text");
            ChooseSelectiveSyncFoldersButton.SetIdentifier("SyncOnboardingView_ChooseSelectiveSyncFolder_Button");

            SyncFolderLabel.SetIdentifier("SyncOnboardingView_SyncFolderLabel_Text");
            SyncFolderPopUpButton.SetIdentifier("SyncOnboardingView_SyncFolderPopUp_Button");
            NextButton.SetIdentifier("SyncOnboardingView_StartSync_Button");
        }

        /// <summary>
        /// The pop-up item names the folder that contains the sync folder, not the sync folder
        /// itself. For example, if the path is /Users/a/Amazon Drive and its parent path is
        /// /Users/a, Path.GetFileName gives "a" as the title. The icon is that parent folder's
        /// Finder icon, shrunk to 14 by 15 points, and the full sync path goes into the tooltip.
        /// </summary>
        private void UpdateSyncFolderPath(string path)
        {
            var parentPath = path.GetParentPath();

            _syncFolderLocationItem.Title = Path.GetFileName(parentPath);
            _syncFolderLocationItem.Image = NSWorkspace.SharedWorkspace.IconForFile(parentPath);
            _syncFolderLocationItem.Image.Size = new CGSize(14, 15);
            SyncFolderPopUpButton.ToolTip = path;
        }

        protected override void Dispose(bool disposing)
        {
            // The menu items exist only once LoadView has run, so they may still be null here.
            _syncFolderLocationItem?.Dispose();
            _otherItem?.Dispose();
            // This ends every subscription made in LoadView; _scope is not null here because every
            // constructor creates it.
            _scope.Dispose();
            base.Dispose(disposing);
        }
    }
}
