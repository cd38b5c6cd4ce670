/*
 * Shows the final onboarding screen. Every constructor path resolves the shared
 * OnboardingViewModel from the Splat locator and creates the subscription scope, so both exist
 * before LoadView runs. LoadView then fills the outlet labels, routes Next clicks to the view
 * model's NextCommand, and shows either the sync or the backup completion panel.
 */
using System;
using System.Reactive.Disposables;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Foundation;
using Splat;

namespace Amazon.CloudDrive.UI.OnboardingWindow.Controllers
{
    public partial class OnboardingEducationViewController : NSViewController
    {
        private OnboardingViewModel _onboardingViewModel;
        private CompositeDisposable _scope;

        #region Constructors
        // Called when created from unmanaged code
        public OnboardingEducationViewController(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public OnboardingEducationViewController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public OnboardingEducationViewController()
            : base("OnboardingEducationView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
            _onboardingViewModel = Locator.Current.GetService<OnboardingViewModel>();
            _scope = new CompositeDisposable();
        }
        #endregion
       
        public override void LoadView()
        {
            // Outlets are connected only after the base LoadView, so every label assignment must
            // come after this call.
            base.LoadView();

            Header.StringValue = Strings.clouddrive_desktop_onboarding_setupcomplete_title;
            
            SyncFolderLabel.StringValue     = "Open your sync folder";
            SyncPreferencesLabel.StringValue = "Preferences and other options";
            SyncDriveOnlineLabel.StringValue = "Open your Amazon Drive online";
            SyncBackupSettingsLabel.StringValue = "Backup settings";

            BackupSettingsLabel.StringValue      = "Backup and sync settings";
            BackupDriveOnlineLabel.StringValue   = "Open your Amazon Drive online";
            BackupPreferencesLabel.StringValue   = "Preferences and other options";

            // Each click executes NextCommand with the argument 1, and the click subscription is
            // kept in _scope.
            NextButton.AsObservable().Subscribe(x => _onboardingViewModel.NextCommand.Execute(1)).WithScope(_scope);

            // The sync setting is read once here, so later changes to IsSyncEnabled do not switch
            // the panels.
            InitializeSubViews(_onboardingViewModel.SyncPage.IsSyncEnabled);
        }


        /// <summary>
        /// Exactly one panel is visible: with sync enabled the sync panel shows and the backup
        /// panel is hidden, and the reverse holds when sync is off.
        /// </summary>
        private void InitializeSubViews(bool syncEnabled)
        {
            SyncCompleteView.Hidden = !syncEnabled;
            BackupCompleteView.Hidden = syncEnabled;
        }
        
    }
}
