/*
 * Works the app's windows end to end, as a user does. Each test signs in against the local server,
 * opens a window from the app menu or its service, and drives its controls on the main thread
 * through OnMain. Clicks that raise an alert which holds the main thread are posted with Later and
 * answered from the test thread with User.Answer. The effects are then checked in the customer
 * settings, the sync database, the schedules, the captured console output or the open window list.
 * Several tests put back what they changed in the shared settings, some in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database.Settings;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.MenuBar;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Quota;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.UI.SelectiveSync;
using Amazon.CloudDrive.UI.AboutWindow;
using Amazon.CloudDrive.UI.AutoConnectWindow;
using Amazon.CloudDrive.UI.FtueWindow;
using Amazon.CloudDrive.UI.FtueWindow.Pages;
using Amazon.CloudDrive.UI.PreferencesWindow;
using Amazon.CloudDrive.UI.ReleaseNotesWindow;
using Amazon.CloudDrive.UI.StartupWindow;
using Amazon.CloudDrive.UI.StatusPopup;
using Amazon.CloudDrive.UI.UpsellWindow;
using Amazon.CloudDrive.UI.StatusPopup.Views;
using AmazonCloudDrive.Tests.Cloud;
using AppKit;
using Xunit;
using static AmazonCloudDrive.Tests.UI.AppUi;

namespace AmazonCloudDrive.Tests.UI
{
    /// <summary>
    /// The windows of the app's own container, opened from its menus and services and worked
    /// through their controls on the main thread.
    /// </summary>
    [Collection(AppContainer.Collection)]
    public class WindowJobsTests
    {
        private readonly LocalServerFixture _server;

        public WindowJobsTests(LocalServerFixture server) => _server = server;

        /// <summary>
        /// Resolved on each access rather than kept in a field, so it comes from the container as
        /// it is when the line runs.
        /// </summary>
        private static ICustomerSettings Settings => Resolve<ICustomerSettings>();

        /// <summary>
        /// Runs on the main thread. Initialize is called only while AppMenu is null, so repeated
        /// calls across tests do not build the menu bar twice. Single fails the test if the title
        /// is missing or appears more than once in the app menu.
        /// </summary>
        private static NSMenuItem AppMenuItem(string title) => OnMain(() =>
        {
            var menu = Resolve<MenuBarController>();
            if (menu.AppMenu == null)
            {
                menu.Initialize();
            }

            return NSApplication.SharedApplication.MainMenu.ItemAt(0).Submenu.Items.Single(i => i.Title == title);
        });

        /// <summary>Opens preferences from the app menu, as the user does.</summary>
        private static PreferencesView OpenPreferences()
        {
            var item = AppMenuItem(Strings.clouddrive_desktop_contextmenu_preferences);
            OnMain(() => item.PerformAction());
            // The service must report the window open before Opened returns the last window whose
            // content is a PreferencesView.
            WaitUntil(() => Resolve<IPreferencesWindowService>().IsOpen);
            return Opened<PreferencesView>();
        }

        /// <summary>The pages the app sends to the browser (the workspace stand-in prints them) while the action runs.</summary>
        private static string Browsed(Action action)
        {
            var console = Console.Out;
            var seen = new StringWriter();
            // Swaps Console.Out for a StringWriter while the action runs. The finally puts the
            // original writer back even when the action throws, so output written after this call
            // is not captured.
            Console.SetOut(seen);
            try { action(); }
            finally { Console.SetOut(console); }
            return seen.ToString();
        }

        [Fact]
        public async Task PreferencesBandwidthLimitIsAppliedAndKept()
        {
            await StartAsync(_server);
            var view = OpenPreferences();
            var bandwidth = view.TabControl.Items.OfType<BandwidthPreferencesTabView>().Single();

            OnMain(() =>
            {
                // The matrix click, typing and OK all run in one main-thread call. EndEditing
                // commits the typed 300 to the field before OK is clicked.
                bandwidth.View.Subviews.OfType<NSMatrix>().First().ClickCell(1, 0);
                bandwidth.UploadRateInputField.TypeText("300");
                bandwidth.UploadRateInputField.EndEditing();
                view.OkButton.PerformClick(null);
            });

            // Waited for rather than asserted, since the setting and the window's close may land
            // after the OK click returns.
            WaitUntil(() => Settings.UploadTransferKiloBytesPerSecond == 300 && !Resolve<IPreferencesWindowService>().IsOpen);
            // Opens a separate CustomerSettings on the customer's settings.json in local storage,
            // so the assertion shows that 300 was written to the file and not only held in memory.
            var file = Path.Combine(Resolve<IAppInfo>().LocalStoragePath, Resolve<ICustomerInfo>().GetCustomerDatabaseFileName("settings.json"));
            Assert.Equal(300, new CustomerSettings(new SettingsDatabase(file), Resolve<IAppSettings>()).UploadTransferKiloBytesPerSecond);
            // Sets the limit to 0 so later tests in the shared container do not run with 300.
            OnMain(() => Settings.UploadTransferKiloBytesPerSecond = 0);
        }

        [Fact]
        public async Task PreferencesStartAtLoginCheckedAndAppliedStaysOnAndListsTheAppByItsBundleName()
        {
            await StartAsync(_server);
            var view = OpenPreferences();
            // Found by identifier anywhere in the view tree; Single fails the test if none or
            // several match.
            var check = User.Views(view).OfType<NSButton>().Single(b => b.Identifier == "Preferences_StartOnStartup_CheckBox");
            OnMain(() =>
            {
                // A click toggles the box, so this test expects start at login to be off when it
                // begins.
                check.PerformClick(null);
                view.OkButton.PerformClick(null);
            });

            var startup = Resolve<IAppStartup>();
            WaitUntil(() => !Resolve<IPreferencesWindowService>().IsOpen);
            Assert.True(startup.GetApplicationStartupStatus());
            // Reads login-items.txt under HOME's Library/Preferences, one item per line. Exactly
            // one line, the bundle's CFBundleName, is expected.
            var loginItems = File.ReadAllLines(Path.Combine(System.Environment.GetEnvironmentVariable("HOME"), "Library", "Preferences", "login-items.txt"));
            Assert.Equal(new[] { Foundation.NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleName").ToString() }, loginItems);
            // Turns start at login back off, and requires SetApplicationStartupStatus to return
            // true.
            Assert.True(startup.SetApplicationStartupStatus(false));
        }

        [Fact]
        public async Task PreferencesManualProxyIsKeptAndUsedForRequests()
        {
            await StartAsync(_server);
            var view = OpenPreferences();
            var proxy = view.TabControl.Items.OfType<ProxyPreferencesTabView>().Single();
            OnMain(() =>
            {
                // no proxy, auto-detect, manual
                proxy.View.Subviews.OfType<NSButton>().ElementAt(2).PerformClick(null);
                proxy.ProxyServerAddressInputField.TypeText("proxy.example");
                proxy.ProxyServerPortInputField.TypeText("8080");
                view.OkButton.PerformClick(null);
            });

            try
            {
                // Waits until Manual is stored and the window has closed before building anything
                // from the settings.
                WaitUntil(() => Settings.ProxySettingsType == ProxySettingsType.Manual && !Resolve<IPreferencesWindowService>().IsOpen);
                var handler = new HttpClientHandler();
                new WebProxyService(() => Settings).ConfigureProxy(handler);
                Assert.Equal(new Uri("http://proxy.example:8080/"), handler.Proxy.GetProxy(new Uri("https://drive.example/")));
            }
            finally
            {
                // Runs even when an assertion above fails, so later tests do not keep the manual
                // proxy.
                Settings.ProxySettingsType = ProxySettingsType.NoProxy;
            }
        }

        [Fact]
        public async Task PreferencesWithAManualProxyOutOfRangeAreRefusedAndStayOpen()
        {
            await StartAsync(_server);
            var view = OpenPreferences();
            var proxy = view.TabControl.Items.OfType<ProxyPreferencesTabView>().Single();
            // Kept to show that a refused OK leaves the stored proxy type unchanged.
            var before = Settings.ProxySettingsType;
            OnMain(() =>
            {
                proxy.View.Subviews.OfType<NSButton>().ElementAt(2).PerformClick(null);
                proxy.ProxyServerAddressInputField.TypeText("proxy.example");
                // 70000 is above 65535, the largest TCP port, so OK is expected to refuse it.
                proxy.ProxyServerPortInputField.TypeText("70000");
            });
            // Clicked in its own main-thread call once the fields hold their text; the warning it
            // raises is found next by User.Answer.
            OnMain(() => view.OkButton.PerformClick(null));

            // Presses the warning's first button (1000) and returns the alert's window so its text
            // can be checked.
            var warning = User.Answer(1000);
            Assert.Contains(Descendants(warning.ContentView).OfType<NSTextField>(), f => f.StringValue == Strings.clouddrive_desktop_preferences_proxy_warning_title);
            // A refused OK keeps preferences open.
            Assert.True(Resolve<IPreferencesWindowService>().IsOpen);
            Assert.Equal(before, Settings.ProxySettingsType);
            // Cancel closes preferences without applying the out-of-range values.
            OnMain(() => view.CancelButton.PerformClick(null));
            WaitUntil(() => !Resolve<IPreferencesWindowService>().IsOpen);
        }

        [Fact]
        public async Task PreferencesSignOutAsksFirstAndCancelKeepsTheCustomerSignedIn()
        {
            await StartAsync(_server);
            var view = OpenPreferences();
            var general = view.TabControl.Items.OfType<GeneralPreferencesTabView>().Single();

            // Sign Out is found by identifier inside the General tab's view.
            OnMain(() => Descendants(general.View).OfType<NSButton>().Single(b => b.Identifier == "Preferences_SignOut_Button").PerformClick(null));
            // Answers the question by its Cancel button, chosen by title, and returns the alert's
            // window for the message check.
            var asked = User.Answer(Strings.clouddrive_desktop_cancel);

            Assert.Contains(Descendants(asked.ContentView).OfType<NSTextField>(), f => f.StringValue == Strings.clouddrive_desktop_signout_message);
            // A short pause, so that any sign-out work started by the click has time to show
            // before the checks.
            Thread.Sleep(200);
            Assert.True(Resolve<IPreferencesWindowService>().IsOpen);
            // A refresh token that is still held means the customer is still signed in.
            Assert.NotNull(Resolve<Amazon.Auth.Map.ITokenProvider>().GetRefreshToken());
            OnMain(() => view.CancelButton.PerformClick(null));
            WaitUntil(() => !Resolve<IPreferencesWindowService>().IsOpen);
        }

        [Fact]
        public async Task StatusPopupListsTheTransferRowsTheNotificationsAndTheAvatarMenu()
        {
            await StartAsync(_server);
            // Called only so that the menu bar controller is initialized before the popup opens;
            // the returned item is unused.
            AppMenuItem(Strings.clouddrive_desktop_contextmenu_preferences);
            // Gives the notifications table an item to list.
            Resolve<IPopupNotificationCenter>().Publish(new AccountOverQuotaNotification());
            var popup = Resolve<IStatusPopupWindowService>();
            // Anchors the popup to the button of a new square status item.
            OnMain(() => popup.ShowRelativeTo(NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Square).Button));

            WaitUntil(() => popup.IsOpen);
            // Takes the view of the last StatusPopupViewController listed among the windows.
            var content = NSApplication.SharedApplication.Windows.Select(w => w.ContentViewController).OfType<StatusPopupViewController>().Last().View;
            var views = Descendants(content).ToList();
            // Exactly one backup state row may be visible.
            Assert.Single(views.OfType<BackupStateRowView>(), row => !row.Hidden);
            // The notification may reach the table after the popup opens, so the row count is
            // waited for.
            WaitUntil(() => views.OfType<NotificationsTableView>().Single().RowCount >= 1);
            // The avatar is the button whose tooltip is the account title; its menu must offer
            // preferences.
            var avatarMenu = views.OfType<NSButton>().Single(b => b.ToolTip == Strings.clouddrive_desktop_preferences_account_title).Menu;
            Assert.Contains(avatarMenu.Items, i => i.Title == Strings.clouddrive_desktop_contextmenu_preferences);
            OnMain(popup.Close);
        }

        [Fact]
        public async Task StatusPopupRetriesTheFailedSyncItemsFromTheSyncRow()
        {
            await StartAsync(_server);
            var mode = Settings.AppMode;
            // A fresh temp folder holding a one-byte a.jpg becomes the sync path, and Sync is
            // added to the app mode on the next line.
            var folder = Directory.CreateTempSubdirectory("sync").FullName;
            File.WriteAllBytes(Path.Combine(folder, "a.jpg"), new byte[] { 1 });
            (Settings.SyncPath, Settings.AppMode) = (folder, mode | AppMode.Sync);
            // The sync engine records the photo's upload as failed.
            var db = Resolve<IFilesSyncDatabase>();
            // Saved as a Waiting non-blocking transfer, then marked Errored with an unknown error
            // and an Error retry reason. The sync row counts this record as one failed item.
            var record = new FilesSyncRecord(Resolve<IFileSystem>().GetPath(Path.Combine(folder, "a.jpg"))) { Status = SyncStatus.Waiting, TransferType = SyncTransferType.NonBlocking };
            db.SaveFile(record);
            db.UpdateStatus(record, SyncStatus.Errored, DateTimeOffset.Now, TransferError.Unknown, RetryReason.Error);
            var popup = Resolve<IStatusPopupWindowService>();
            try
            {
                OnMain(() => popup.ShowRelativeTo(NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Square).Button));
                WaitUntil(() => popup.IsOpen);
                var row = Descendants(NSApplication.SharedApplication.Windows.Select(w => w.ContentViewController).OfType<StatusPopupViewController>().Last().View).OfType<SyncStateRowView>().Single();
                // Each call looks on the main thread and returns null while the row is hidden or
                // has no Retry button, so the waits below can poll it.
                NSButton Retry() => OnMain(() => row.Hidden ? null : Descendants(row).OfType<NSButton>().SingleOrDefault(b => b.Title == Strings.clouddrive_desktop_login_ui_retry_button));
                WaitUntil(() => Retry() != null);
                // The stats text is the error string formatted with 1, for the one failed record.
                Assert.Contains(Descendants(row).OfType<NSTextField>(), f => f.StringValue == string.Format(Strings.clouddrive_desktop_statuspopup_stats_error, 1));

                var retry = Retry();
                OnMain(() => retry.PerformClick(null));

                // Any status other than Errored passes; the test does not require a particular
                // next state.
                WaitUntil(() => db.GetFileByLocalPath(record.LocalPath).Status != SyncStatus.Errored);
                // With the record out of Errored, the Retry button goes away or the row hides.
                WaitUntil(() => Retry() == null);
            }
            finally
            {
                // Closes the popup, deletes the record and restores the app mode even when a step
                // above failed.
                OnMain(popup.Close);
                db.DeleteFile(record);
                Settings.AppMode = mode;
            }
        }

        [Fact]
        public async Task ReleaseNotesOpenFromTheAppMenuOnThisVersionsPageAndAreMarkedSeen()
        {
            await StartAsync(_server);
            var service = Resolve<IReleaseNotesWindowService>();
            var item = AppMenuItem(Strings.clouddrive_desktop_contextmenu_releasenotes);

            OnMain(() => item.PerformAction());

            WaitUntil(() => service.IsOpen);
            // The page opened is the English release notes, carrying the app's assembly version as
            // currentAppVersion.
            Assert.Contains("release_notes_en.html?currentAppVersion=" + Resolve<IAppInfo>().AssemblyVersion, Opened<ReleaseNotesView>().MainFrameUrl);
            // Opening the notes stores the current release notes version in settings, which marks
            // them as seen.
            WaitUntil(() => Settings.ReleaseNotesVersion == CustomerSettings.CurrentReleaseNotesVersion);
            OnMain(service.Close);
        }

        [Fact]
        public async Task AutoConnectWindowNamesTheDriveAndDontAskAgainTurnsAutoConnectOff()
        {
            await StartAsync(_server);
            // Auto-connect starts on so that the test can see Don't ask again turn it off.
            Settings.EnableAutoConnect = true;
            var service = Resolve<IAutoConnectWindowService>();
            // Shows the window for a drive named Camera whose volume is the temp folder.
            OnMain(() => service.Show(new DriveDetails { FriendlyName = "Camera", Volume = Path.GetTempPath() }));

            // The window naming this drive (another job may have left one of its own).
            AutoConnectView view = null;
            WaitUntil(() => (view = NSApplication.SharedApplication.Windows.Where(w => w.IsVisible).Select(w => w.ContentView).OfType<AutoConnectView>()
                .LastOrDefault(v => Descendants(v).OfType<NSTextField>().Any(f => f.StringValue.Contains("Camera")))) != null);
            OnMain(() => Descendants(view).OfType<NSButton>().Single(b => b.Title == Strings.clouddrive_desktop_autoconnectwindow_dontaskagain).PerformClick(null));

            // The setting turning off and the window closing are awaited together.
            WaitUntil(() => !Settings.EnableAutoConnect && !service.IsOpen);
        }

        [Fact]
        public async Task StartupWindowGreetsTheCustomerOnceTheirSettingsAreAvailable()
        {
            await StartAsync(_server);
            var service = Resolve<IStartupWindowService>();
            OnMain(service.Show);
            NSView view = null;
            // The startup window is the last one whose content view has a direct subview with the
            // identifier _startupProgressView.
            WaitUntil(() => (view = NSApplication.SharedApplication.Windows.Select(w => w.ContentView).LastOrDefault(v => v.Subviews.Any(s => s.Identifier == "_startupProgressView"))) != null);
            // The greeting expected is the format string filled in with the customer's name.
            var greeting = string.Format(Strings.clouddrive_desktop_startupwindow_greeting, Resolve<ICustomerInfo>().Name);

            // The greeting is looked for only after the settings-available event has been
            // published.
            Resolve<IEventService>().Publish(new CustomerSettingsAvailableEvent());

            // The text field must be visible and hold exactly the greeting.
            WaitUntil(() => Descendants(view).OfType<NSTextField>().Any(f => !f.Hidden && f.StringValue == greeting));
            OnMain(service.Close);
        }

        [Fact]
        public async Task SelectiveSyncOpensAsASheetOnPreferencesFromTheSyncTab()
        {
            await StartAsync(_server);
            // Set for this test and cleared at its end.
            Settings.PreviouslyEnabledSync = true;
            var view = OpenPreferences();

            OnMain(() => view.TabControl.Items.OfType<SyncPreferencesTabView>().Single().SelectiveSyncButton.PerformClick(null));

            // Selective sync opens as a sheet attached to the preferences window rather than as a
            // window of its own.
            WaitUntil(() => view.Window.AttachedSheet != null);
            Assert.Equal(Strings.clouddrive_desktop_selectivesyncwindow_title, view.Window.AttachedSheet.Title);
            OnMain(() =>
            {
                // Both steps run in one main-thread call: the sheet is closed through its service
                // before Cancel closes preferences.
                Resolve<ISelectiveSyncWindowService>().Close();
                view.CancelButton.PerformClick(null);
            });
            WaitUntil(() => !Resolve<IPreferencesWindowService>().IsOpen);
            Settings.PreviouslyEnabledSync = false;
        }

        [Fact]
        public async Task AFolderLeftOutOfSyncIsChosenAgainWithSelectAllAndItsPhotoIsQueuedToComeDown()
        {
            await StartAsync(_server);
            var mode = Settings.AppMode;
            (Settings.SyncPath, Settings.AppMode) = (Directory.CreateTempSubdirectory("sync").FullName, mode | AppMode.Sync);
            // A new cloud folder with a photo, left out as new by the sync engine's pass over the cloud.
            var storage = Resolve<ICloudDriveStorageService>();
            // The Guid makes the folder's name unique, so this run's folder does not clash with
            // one already in the cloud.
            var folder = await storage.CreateFolder("chosen-" + Guid.NewGuid().ToString("N"), (await storage.GetRootFolder()).NodeId);
            var bytes = new byte[] { 1, 2, 3 };
            // Uploads the three bytes as p.jpg into the folder, with the lowercase hex MD5 of
            // those bytes.
            var photo = (await Resolve<ICloudDriveService>().UploadFile<UploadResponseNode>(new UploadRequest { Name = "p.jpg", FileSize = 3, Kind = "FILE", ParentNodeId = folder.NodeId, Method = HttpMethod.Post },
                new MemoryStream(bytes), Convert.ToHexStringLower(MD5.HashData(bytes)))).Data;
            // Pulls the cloud changes into the local cloud database, so the pass below sees the
            // new folder and photo.
            await Resolve<ICloudDriveChangesService>().GetLatestChanges();
            var db = Resolve<IFilesSyncDatabase>();
            // One pass over the modified nodes with checkForNewFolders on. The assertion after the
            // first pass shows that it records the new folder as excluded.
            void Pass() => db.GetModifiedNodesAndPopulateNewDownloads(Resolve<ICloudDriveDatabase>(), checkForNewFolders: true);
            Pass();
            Assert.NotNull(db.GetExcludedFolderByNodeId(folder.NodeId));
            try
            {
                // Choose Folders to Sync, Select All, Sync; the preferences' OK applies the choice.
                var view = OpenPreferences();
                OnMain(() => view.TabControl.Items.OfType<SyncPreferencesTabView>().Single().SelectiveSyncButton.PerformClick(null));
                WaitUntil(() => view.Window.AttachedSheet != null);
                var buttons = Descendants(view.Window.AttachedSheet.ContentView).OfType<NSButton>().ToList();
                var sync = buttons.Single(b => b.Title == Strings.clouddrive_desktop_selectivesyncwindow_sync);
                // Waits for Sync to be enabled before clicking Select All.
                WaitUntil(() => sync.Enabled);
                OnMain(() => buttons.Single(b => b.Title == Strings.clouddrive_desktop_selectivesyncwindow_selectall).PerformClick(null));
                // Select All has taken effect once every folder in the view model has IsChecked
                // equal to true; null does not count.
                WaitUntil(() => Resolve<ISelectiveSyncWindowService>().SelectiveSyncWindowViewModel.SyncFolders.All(f => f.IsChecked == true));
                OnMain(() => sync.PerformClick(null));
                OnMain(() => view.OkButton.PerformClick(null));
                // Applying the choice removes the folder's exclusion record.
                WaitUntil(() => db.GetExcludedFolderByNodeId(folder.NodeId) == null);

                // The next pass keeps it in and queues its photo for the sync folder.
                Pass();
                Assert.Null(db.GetExcludedFolderByNodeId(folder.NodeId));
                // The photo's record must exist and be Waiting; a missing record gives null and
                // fails.
                Assert.Equal(SyncStatus.Waiting, db.GetFileByNodeId(photo.NodeId)?.Status);
            }
            finally
            {
                Settings.AppMode = mode;
                // Deletes the sync database that this test filled, so its records do not reach
                // later tests.
                BaseDatabase.DeleteDatabase((BaseDatabase)db);
            }
        }

        [Fact]
        public async Task OneSubfolderUntickedInChooseFoldersToSyncIsLeftOutByItsPathInTheSyncFolder()
        {
            await StartAsync(_server);
            // Both settings that this test changes are saved here and restored in finally.
            var (mode, excludeNew) = (Settings.AppMode, Settings.ExcludeNewCloudFolders);
            var sync = Directory.CreateTempSubdirectory("sync").FullName;
            // New cloud folders are synced, not left out as new.
            (Settings.SyncPath, Settings.AppMode, Settings.ExcludeNewCloudFolders) = (sync, mode | AppMode.Sync, false);
            var storage = Resolve<ICloudDriveStorageService>();
            var parent = await storage.CreateFolder("parent-" + Guid.NewGuid().ToString("N"), (await storage.GetRootFolder()).NodeId);
            await storage.CreateFolder("left-out", parent.NodeId);
            await storage.CreateFolder("kept", parent.NodeId);
            await Resolve<ICloudDriveChangesService>().GetLatestChanges();
            var db = Resolve<IFilesSyncDatabase>();
            try
            {
                // Choose Folders to Sync: each folder is a row with its checkbox; the parent's row
                // expanded shows its subfolders; one is unticked, Sync, the preferences' OK and the alert's OK.
                var view = OpenPreferences();
                OnMain(() => view.TabControl.Items.OfType<SyncPreferencesTabView>().Single().SelectiveSyncButton.PerformClick(null));
                WaitUntil(() => view.Window.AttachedSheet != null);
                var outline = Descendants(view.Window.AttachedSheet.ContentView).OfType<NSOutlineView>().Single();
                // Runs on the main thread over every outline row and takes column 0's FolderCell
                // with that label. makeIfNecessary true builds views for rows not yet shown.
                FolderCell Row(string name) => OnMain(() => Enumerable.Range(0, (int)outline.RowCount).Select(r => outline.GetView(0, r, true)).OfType<FolderCell>().FirstOrDefault(c => c.Label.StringValue == name));
                // The parent's box being On shows that its row is loaded and, with new folders not
                // excluded, ticked.
                WaitUntil(() => Row(parent.Name)?.CheckBox.State == NSCellStateValue.On);
                // Expands the parent through its view model item so that its two subfolders get
                // rows.
                OnMain(() => outline.ExpandItem(Resolve<ISelectiveSyncWindowService>().SelectiveSyncWindowViewModel.SyncFolders.Single(f => f.Name == parent.Name)));
                var leftOut = Row("left-out");
                OnMain(() => leftOut.CheckBox.PerformClick(null));
                // With one of the two subfolders unticked, the parent's box goes to Mixed.
                WaitUntil(() => Row(parent.Name).CheckBox.State == NSCellStateValue.Mixed);
                OnMain(() => Descendants(view.Window.AttachedSheet.ContentView).OfType<NSButton>().Single(b => b.Title == Strings.clouddrive_desktop_selectivesyncwindow_sync).PerformClick(null));
                // Posted with Later because the alert that OK raises holds the main thread until
                // User.Answer clicks the alert's OK from here.
                Later(() => view.OkButton.PerformClick(null));
                User.Answer(Strings.clouddrive_desktop_preferences_okButton);
                WaitUntil(() => !Resolve<IPreferencesWindowService>().IsOpen);

                // The exclusion is recorded under the full path of left-out in the sync folder;
                // the parent and kept must not be excluded.
                WaitUntil(() => db.IsFolderExcluded(Path.Combine(sync, parent.Name, "left-out")));
                Assert.False(db.IsFolderExcluded(Path.Combine(sync, parent.Name)));
                Assert.False(db.IsFolderExcluded(Path.Combine(sync, parent.Name, "kept")));
            }
            finally
            {
                (Settings.AppMode, Settings.ExcludeNewCloudFolders) = (mode, excludeNew);
                BaseDatabase.DeleteDatabase((BaseDatabase)db);
            }
        }

        [Fact]
        public async Task FirstRunWindowBacksUpThePicturesFolderItOffersOnceTheUpsellIsPassed()
        {
            await StartAsync(_server);
            // Created so that the first-run window has a Pictures folder to offer.
            var pictures = Resolve<IFolderManager>().GetFolderPath(FolderType.Pictures);
            Directory.CreateDirectory(pictures);
            OnMain(() => Resolve<IFtueWindowService>().Show(FtueWindowSource.FirstTimeOpened));
            var view = Opened<FtueView>();
            // Matches a visible button by title or by identifier, so one helper serves both
            // lookups.
            NSButton Button(string title) => Descendants(view).OfType<NSButton>().FirstOrDefault(b => !b.Hidden && (b.Title == title || b.Identifier == title));

            WaitUntil(() => Button(Strings.clouddrive_desktop_ftuewindow_welcomepage_next) != null);
            // Next on the welcome page leads to the folder configuration page.
            OnMain(() => Button(Strings.clouddrive_desktop_ftuewindow_welcomepage_next).PerformClick(null));
            WaitUntil(() => Descendants(view).OfType<ConfigureAnyFoldersPage>().Any());
            // The local server's customer has no plan: Next leads to the upsell page, whose "not now" ends the setup.
            OnMain(() => Button(Strings.clouddrive_desktop_ftuewindow_welcomepage_next).PerformClick(null));
            // The upsell's close button is found by its identifier.
            WaitUntil(() => Button("UpsellModal_Close_Button") != null);
            OnMain(() => Button("UpsellModal_Close_Button").PerformClick(null));

            // Once the upsell is passed, a backup schedule for the Pictures path must appear.
            WaitUntil(() => Resolve<ISchedulesManager>().ListSchedules().Any(s => s.LocalPath == pictures));
        }

        [Fact]
        public async Task GetStartedWhileTheFirstRunWindowIsOpenWaitsForItToClose()
        {
            await StartAsync(_server);
            var service = Resolve<IFtueWindowService>();
            OnMain(() => service.Show(FtueWindowSource.FirstTimeOpened));
            Opened<FtueView>();

            // ShowDialog returns a task. While the first-run window opened above is still open,
            // that task must not be complete.
            var closed = OnMain(() => service.ShowDialog(FtueWindowSource.GetStarted));
            Assert.False(closed.IsCompleted);
            service.Close();

            // Closing the window must complete the dialog's task and leave the service closed.
            WaitUntil(() => closed.IsCompleted && !service.IsOpen);
        }

        [Fact]
        public async Task FirstRunFolderListRefusesAFolderInsideAChosenDriveRoot()
        {
            await StartAsync(_server);
            var list = Resolve<FtueFolderListViewModel>();
            // Pictures and Videos, when present, are preselected; the user removes them first.
            OnMain(() =>
            {
                list.ScheduledFolderList.Clear();
                // Clearing and adding / happen in one main-thread call, before the child folder is
                // tried.
                list.AddSelectedFolder("/");
            });
            // The temp path lies under /, so adding it raises a warning that holds the main
            // thread; it is therefore posted with Later.
            Later(() => list.AddSelectedFolder(Path.GetTempPath()));
            // The child folder warning.
            User.Answer(1000);

            // Only / remains, because the child folder was refused.
            Assert.Equal(new[] { "/" }, list.ScheduledFolderList.Select(f => f.Path));
        }

        [Fact]
        public async Task UpsellBuyMoreStorageOpensTheStoragePageAndCloses()
        {
            await StartAsync(_server);
            var service = Resolve<IUpsellWindowService>();
            // The upsell window is the app's modal window until it closes.
            Later(() => service.Show(UpsellType.NearQuota));
            // User.Dialog waits for the upsell as the modal window; Buy More is found by
            // identifier.
            var buy = Descendants(User.Dialog().ContentView).OfType<NSButton>().Single(b => b.Identifier == "UpsellModal_BuyMore_Button");

            // The output captured during the click must contain the manage-storage page's path.
            Assert.Contains(CloudDriveLink.ManageStorage.UrlPath, Browsed(() => OnMain(() => buy.PerformClick(null))));
            // Buy More also closes the upsell.
            Assert.False(service.IsOpen);
        }

        [Fact]
        public async Task AboutWindowShowsTheVersionOpensThePrivacyNoticeAndSendsTheLogs()
        {
            await StartAsync(_server);
            var version = Resolve<IAppInfo>().Version;
            var reports = 0;
            // Counted with Interlocked because the events may arrive on another thread; the
            // subscription ends with the test.
            using var _ = Resolve<IEventService>().OfType<GetReportEvent>().Subscribe(e => Interlocked.Increment(ref reports));
            OnMain(Resolve<IAboutWindowService>().Show);
            var view = Opened<AboutView>();
            Assert.Contains(Descendants(view).OfType<NSTextField>(), f => f.StringValue.Contains(version));
            var buttons = Descendants(view).OfType<NSButton>().ToList();

            // The privacy click's output is captured. Send Logs raises an alert, so it is posted
            // with Later and answered with the alert's first button.
            var browsed = Browsed(() => OnMain(() => buttons.Single(b => b.Identifier == "AboutView_PrivacyNotice_Button").PerformClick(null)));
            Later(() => buttons.Single(b => b.Identifier == "AboutView_SendLogs_Button").PerformClick(null));
            User.Answer(1000);

            Assert.Contains(CloudDriveLink.PrivacyNotice.UrlPath, browsed);
            // Exactly one report request must follow the answer.
            WaitUntil(() => reports == 1);
            OnMain(() => buttons.Single(b => b.Identifier == "AboutView_Close_Button").PerformClick(null));
            WaitUntil(() => !Resolve<IAboutWindowService>().IsOpen);
        }

        [Fact]
        public async Task PreferencesStartAtLoginUncheckedAndAppliedRemovesTheLoginItemWithoutAnAlert()
        {
            await StartAsync(_server);
            var startup = Resolve<IAppStartup>();
            // Start at login is turned on first, so the click below turns it off.
            Assert.True(startup.SetApplicationStartupStatus(true));
            var view = OpenPreferences();
            var check = User.Views(view).OfType<NSButton>().Single(b => b.Identifier == "Preferences_StartOnStartup_CheckBox");

            OnMain(() =>
            {
                check.PerformClick(null);
                view.OkButton.PerformClick(null);
            });

            // A failure would hold the window open behind its "option isn't available" alert.
            WaitUntil(() => !Resolve<IPreferencesWindowService>().IsOpen);
            // The click and OK must leave start at login off.
            Assert.False(startup.GetApplicationStartupStatus());
        }
    }
}
