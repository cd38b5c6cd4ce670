using System;
using System.IO;
using Foundation;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database.Settings;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.MenuBar;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Quota;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI.AboutWindow;
using Amazon.CloudDrive.UI.AutoConnectWindow;
using Amazon.CloudDrive.UI.FtueWindow;
using Amazon.CloudDrive.UI.IntentHandlers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.PreferencesWindow;
using Amazon.CloudDrive.UI.ReleaseNotesWindow;
using Amazon.CloudDrive.UI.SelectiveSync;
using Amazon.CloudDrive.UI.StartupWindow;
using Amazon.CloudDrive.UI.StatusPopup;
using Amazon.CloudDrive.UI.UpsellWindow;
using Amazon.CloudDrive.UI.StatusPopup.Views;
using AppKit;
using Autofac;
using Serilog;
using Xunit;

namespace AmazonCloudDrive.Tests.UI
{
    /// <summary>
    /// The windows as their services open them from the container, worked through their controls.
    /// </summary>
    [Collection(UiContainer.Collection)]
    public class WindowJobsTests : IClassFixture<UiContainer>, IDisposable
    {
        private readonly UiContainer _ui;
        private PreferencesActionIntentHandler _handler;

        public WindowJobsTests(UiContainer ui) => _ui = ui;

        public void Dispose() => _handler?.Dispose();

        private static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(10);
            }

            Assert.True(condition());
        }

        private static TView OpenedView<TView>() where TView : NSView =>
            NSApplication.SharedApplication.Windows.Select(w => w.ContentView).OfType<TView>().Last();

        private static IEnumerable<NSView> Descendants(NSView view) => view.Subviews.SelectMany(v => Descendants(v).Prepend(v));

        [Fact]
        public void PreferencesBandwidthLimitIsAppliedAndKept()
        {
            var view = OpenPreferences();
            var bandwidth = view.TabControl.Items.OfType<BandwidthPreferencesTabView>().Single();
            Assert.True(bandwidth.UploadRateDontLimitCheck);
            Assert.False(bandwidth.UploadRateInputField.Editable);

            bandwidth.View.Subviews.OfType<NSMatrix>().First().ClickCell(1, 0);
            Assert.True(bandwidth.UploadRateInputField.Editable);
            bandwidth.UploadRateInputField.TypeText("300");
            bandwidth.UploadRateInputField.EndEditing();
            view.OkButton.PerformClick(null);

            WaitUntil(() => _ui.CustomerSettings.UploadTransferKiloBytesPerSecond == 300 && !_ui.Container.Resolve<IPreferencesWindowService>().IsOpen);
            var kept = new CustomerSettings(new SettingsDatabase(_ui.SettingsPath), _ui.Container.Resolve<IAppSettings>());
            Assert.Equal(300, kept.UploadTransferKiloBytesPerSecond);
            Assert.Equal(0, kept.DownloadTransferKiloBytesPerSecond);
        }
    
        [Fact]
        public void StatusPopupListsTheTransferRowsTheNotificationsAndTheAvatarMenu()
        {
            _ui.Container.Resolve<MenuBarController>().Initialize();
            _ui.Container.Resolve<IPopupNotificationCenter>().Publish(new AccountOverQuotaNotification());
            var anchor = NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Square).Button;
            var popup = _ui.Container.Resolve<IStatusPopupWindowService>();
            popup.ShowRelativeTo(anchor);

            Assert.True(popup.IsOpen);
            var content = NSApplication.SharedApplication.Windows.Select(w => w.ContentViewController).OfType<StatusPopupViewController>().Last().View;
            var views = Descendants(content).ToList();
            Assert.Single(views.OfType<BackupStateRowView>(), row => !row.Hidden);
            var notifications = views.OfType<NotificationsTableView>().Single();
            Assert.Equal(1, (int)notifications.RowCount);
            var avatarMenu = views.OfType<NSButton>().Single(b => b.ToolTip == Strings.clouddrive_desktop_preferences_account_title).Menu;
            Assert.Contains(avatarMenu.Items, i => i.Title == Strings.clouddrive_desktop_contextmenu_preferences);
            popup.Close();
        }
    
        [Fact]
        public void PreferencesStartAtLoginCheckedAndAppliedStaysOnAndListsTheAppByItsBundleName()
        {
            // The real login items, through the osascript stand-in, kept under the test's own home.
            var home = System.Environment.GetEnvironmentVariable("HOME");
            System.Environment.SetEnvironmentVariable("HOME", _ui.Folder);
            try
            {
                var view = OpenPreferences(new AppStartup());
                var check = Descendants(view).OfType<NSButton>().Single(b => b.Identifier == "Preferences_StartOnStartup_CheckBox");

                check.PerformClick(null);
                view.OkButton.PerformClick(null);

                WaitUntil(() => !_ui.Container.Resolve<IPreferencesWindowService>().IsOpen);
                Assert.True(new AppStartup().GetApplicationStartupStatus());
                var loginItems = File.ReadAllLines(Path.Combine(_ui.Folder, "Library", "Preferences", "login-items.txt"));
                Assert.Equal(new[] { NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleName").ToString() }, loginItems);
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("HOME", home);
            }
        }

        /// <summary>Opens preferences with the handler that applies them listening, as the app does.</summary>
        private PreferencesView OpenPreferences(IAppStartup startup = null)
        {
            var c = _ui.Container;
            _handler = new PreferencesActionIntentHandler(_ui.CustomerSettings, c.Resolve<IPreferencesWindowService>(),
                startup ?? c.Resolve<IAppStartup>(), c.Resolve<IManualUploadService>(), c.Resolve<ILogger>());
            _handler.Subscribe(_ui.Bus);
            c.Resolve<IPreferencesWindowService>().Show();
            return OpenedView<PreferencesView>();
        }

        [Fact]
        public void PreferencesManualProxyIsKeptAndUsedForRequests()
        {
            var view = OpenPreferences();
            var proxy = view.TabControl.Items.OfType<ProxyPreferencesTabView>().Single();
            // no proxy, auto-detect, manual
            proxy.View.Subviews.OfType<NSButton>().ElementAt(2).PerformClick(null);
            Assert.True(proxy.ManualProxyCheck);
            Assert.False(proxy.AutoDetectProxyCheck);
            proxy.ProxyServerAddressInputField.TypeText("proxy.example");
            proxy.ProxyServerPortInputField.TypeText("8080");
            view.OkButton.PerformClick(null);

            WaitUntil(() => _ui.CustomerSettings.ProxySettingsType == ProxySettingsType.Manual && !_ui.Container.Resolve<IPreferencesWindowService>().IsOpen);
            Assert.Equal(("proxy.example", 8080), (_ui.CustomerSettings.ProxyServer, _ui.CustomerSettings.ProxyPort));
            var handler = new HttpClientHandler();
            new WebProxyService(() => _ui.CustomerSettings).ConfigureProxy(handler);
            Assert.Equal(new Uri("http://proxy.example:8080/"), handler.Proxy.GetProxy(new Uri("https://drive.example/")));
        }
    
        [Fact]
        public async Task PreferencesWithAManualProxyOutOfRangeAreRefusedAndStayOpen()
        {
            var view = OpenPreferences();
            var service = _ui.Container.Resolve<IPreferencesWindowService>();
            var proxy = view.TabControl.Items.OfType<ProxyPreferencesTabView>().Single();
            proxy.View.Subviews.OfType<NSButton>().ElementAt(2).PerformClick(null);
            proxy.ProxyServerAddressInputField.TypeText("proxy.example");
            proxy.ProxyServerPortInputField.TypeText("70000");
            var before = (_ui.CustomerSettings.ProxySettingsType, _ui.CustomerSettings.ProxyPort);

            var applied = Task.Run(() => _handler.OnNext(new PreferencesActionIntent(CloseAction.ApplyAndClose, ((PreferencesWindowService)service).PreferencesViewModel)));
            var warning = User.Answer(1000);
            await applied;

            Assert.Contains(Descendants(warning.ContentView).OfType<NSTextField>(), f => f.StringValue == Strings.clouddrive_desktop_preferences_proxy_warning_title);

            Assert.True(service.IsOpen);
            Assert.Equal(before, (_ui.CustomerSettings.ProxySettingsType, _ui.CustomerSettings.ProxyPort));
            view.CancelButton.PerformClick(null);
            WaitUntil(() => !service.IsOpen);
        }
    
        private sealed class SignOutRecorder : ICustomerSignOut
        {
            public readonly TaskCompletionSource<bool> Restart = new TaskCompletionSource<bool>();

            public Task SignOut(bool shouldRestart = true)
            {
                Restart.TrySetResult(shouldRestart);
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task PreferencesSignOutAsksThenSignsOutAndRestarts()
        {
            var view = OpenPreferences();
            var service = _ui.Container.Resolve<IPreferencesWindowService>();
            var signOut = new SignOutRecorder();
            using var handler = new DeregisterUserIntentHandler(service, signOut, Fake<IAppModeHandler>.Create());
            handler.Subscribe(_ui.Bus);

            var general = view.TabControl.Items.OfType<GeneralPreferencesTabView>().Single();
            Descendants(general.View).OfType<NSButton>().Single(b => b.Identifier == "Preferences_SignOut_Button").PerformClick(null);
            User.Answer(Strings.clouddrive_desktop_preferences_okButton);

            Assert.True(await signOut.Restart.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.False(service.IsOpen);
        }
    
        [Fact]
        public void AppMenuPreferencesItemOpensPreferences()
        {
            var service = _ui.Container.Resolve<IPreferencesWindowService>();
            using var handler = new ShowPreferencesIntentHandler(service);
            handler.Subscribe(_ui.Bus);
            _ui.Container.Resolve<MenuBarController>().Initialize();

            var appMenu = NSApplication.SharedApplication.MainMenu.ItemAt(0).Submenu;
            appMenu.Items.Single(i => i.Title == Strings.clouddrive_desktop_contextmenu_preferences).PerformAction();

            WaitUntil(() => service.IsOpen);
            service.Close();
        }
    
        [Fact]
        public void ReleaseNotesOpenFromTheAppMenuOnThisVersionsPageAndAreMarkedSeen()
        {
            var service = _ui.Container.Resolve<IReleaseNotesWindowService>();
            using var handler = new ShowReleaseNotesWindowIntentHandler(service);
            handler.Subscribe(_ui.Bus);
            _ui.Container.Resolve<MenuBarController>().Initialize();

            var appMenu = NSApplication.SharedApplication.MainMenu.ItemAt(0).Submenu;
            appMenu.Items.Single(i => i.Title == Strings.clouddrive_desktop_contextmenu_releasenotes).PerformAction();

            WaitUntil(() => service.IsOpen);
            var page = OpenedView<ReleaseNotesView>().MainFrameUrl;
            Assert.Contains("release_notes_en.html?currentAppVersion=" + _ui.Container.Resolve<IAppInfo>().AssemblyVersion, page);
            // Marked seen on the bus thread just after the window is up.
            WaitUntil(() => _ui.CustomerSettings.ReleaseNotesVersion == CustomerSettings.CurrentReleaseNotesVersion);
            service.Close();
        }
    
        [Fact]
        public void AutoConnectWindowNamesTheDriveAndDontAskAgainTurnsAutoConnectOff()
        {
            _ui.CustomerSettings.EnableAutoConnect = true;
            var service = _ui.Container.Resolve<IAutoConnectWindowService>();
            service.Show(new DriveDetails { FriendlyName = "Camera", Volume = _ui.Folder });

            var view = OpenedView<AutoConnectView>();
            Assert.Contains(Descendants(view).OfType<NSTextField>(), f => f.StringValue.Contains("Camera"));
            Descendants(view).OfType<NSButton>().Single(b => b.Title == Strings.clouddrive_desktop_autoconnectwindow_dontaskagain).PerformClick(null);

            Assert.False(_ui.CustomerSettings.EnableAutoConnect);
            Assert.False(service.IsOpen);
        }
    
        [Fact]
        public void StartupWindowGreetsTheCustomerOnceTheirSettingsAreAvailable()
        {
            var service = _ui.Container.Resolve<IStartupWindowService>();
            service.Show();
            var view = NSApplication.SharedApplication.Windows.Select(w => w.ContentView).Last(v => v.Subviews.Any(s => s.Identifier == "_startupProgressView"));
            var greeting = string.Format(Strings.clouddrive_desktop_startupwindow_greeting, "Ann");
            Assert.DoesNotContain(Descendants(view).OfType<NSTextField>(), f => !f.Hidden && f.StringValue == greeting);

            _ui.Bus.Publish(new CustomerSettingsAvailableEvent());

            WaitUntil(() => Descendants(view).OfType<NSTextField>().Any(f => !f.Hidden && f.StringValue == greeting));
            service.Close();
        }
    
        [Fact]
        public void SelectiveSyncOpensAsASheetOnPreferencesFromTheSyncTab()
        {
            _ui.CustomerSettings.PreviouslyEnabledSync = true;
            var selectiveSync = _ui.Container.Resolve<ISelectiveSyncWindowService>();
            using var handler = new ShowSelectiveSyncWindowIntentHandler(selectiveSync);
            handler.Subscribe(_ui.Bus);
            var view = OpenPreferences();

            view.TabControl.Items.OfType<SyncPreferencesTabView>().Single().SelectiveSyncButton.PerformClick(null);

            WaitUntil(() => view.Window.AttachedSheet != null);
            Assert.Equal(Strings.clouddrive_desktop_selectivesyncwindow_title, view.Window.AttachedSheet.Title);
            selectiveSync.Close();
            view.CancelButton.PerformClick(null);
            WaitUntil(() => !_ui.Container.Resolve<IPreferencesWindowService>().IsOpen);
        }
    
        [Fact]
        public void FirstRunWindowBacksUpThePicturesFolderItOffers()
        {
            var account = Fake<IAccountInfo>.Of(_ui.Container.Resolve<IAccountInfo>());
            account.Values["HasPlans"] = true;
            account.Values["AccountInfoLastUpdated"] = (DateTimeOffset?)DateTimeOffset.Now;
            var service = _ui.Container.Resolve<IFtueWindowService>();
            service.Show(FtueWindowSource.FirstTimeOpened);
            var view = OpenedView<FtueView>();
            NSButton Button(string title) => Descendants(view).OfType<NSButton>().Single(b => !b.Hidden && b.Title == title);

            Button(Strings.clouddrive_desktop_ftuewindow_welcomepage_next).PerformClick(null);
            WaitUntil(() => Descendants(view).OfType<NSButton>().Any(b => !b.Hidden && b.Title == Strings.clouddrive_desktop_ftuewindow_configuredefaultfolderspage_done));
            Button(Strings.clouddrive_desktop_ftuewindow_configuredefaultfolderspage_done).PerformClick(null);

            WaitUntil(() => _ui.BackupScans.Created.Contains(_ui.PicturesPath));
        }
    
        [Fact]
        public void UpsellBuyMoreStorageOpensTheStoragePageAndCloses()
        {
            var service = _ui.Container.Resolve<IUpsellWindowService>();
            // The upsell window is the app's modal window until it closes.
            var shown = Task.Run(() => service.Show(UpsellType.NearQuota));
            var buy = Descendants(User.Dialog().ContentView).OfType<NSButton>().Single(b => b.Identifier == "UpsellModal_BuyMore_Button");

            buy.PerformClick(null);

            Assert.True(shown.Wait(TimeSpan.FromSeconds(5)));
            Assert.Contains(_ui.Browser.Launched, url => url.Contains(CloudDriveLink.ManageStorage.UrlPath));
            Assert.False(service.IsOpen);
        }
    
        [Fact]
        public void AboutWindowShowsTheVersionOpensThePrivacyNoticeAndSendsTheLogs()
        {
            var version = _ui.Container.Resolve<IAppInfo>().Version;
            Assert.Matches(@"^\d+(\.\d+)+", version);
            var reports = 0;
            using var _ = _ui.Bus.OfType<GetReportEvent>().Subscribe(e => Interlocked.Increment(ref reports));
            _ui.Container.Resolve<IAboutWindowService>().Show();
            var view = OpenedView<AboutView>();
            Assert.Contains(Descendants(view).OfType<NSTextField>(), f => f.StringValue.Contains(version));
            var buttons = Descendants(view).OfType<NSButton>().ToList();

            buttons.Single(b => b.Identifier == "AboutView_PrivacyNotice_Button").PerformClick(null);
            buttons.Single(b => b.Identifier == "AboutView_SendLogs_Button").PerformClick(null);
            User.Answer(1000);

            Assert.Contains(_ui.Browser.Launched, url => url.Contains(CloudDriveLink.PrivacyNotice.UrlPath));
            WaitUntil(() => reports == 1);
        }
    }
}
