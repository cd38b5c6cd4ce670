/*
 * Builds two macOS menus: a pop-up menu exposed through AppMenu, and the application's main menu
 * bar with an app submenu, an Edit submenu and a Window submenu. Initialize must run once before
 * either menu is used, because it creates the menu items that status updates later change. The
 * controller is the pop-up menu's delegate, so AppKit calls menuWillOpen: and menuDidClose: on it.
 * Those handlers record metrics, push true or false into MenuOpen, and on open refresh the
 * pause/resume item from the worker state on a background task. Item clicks record a business
 * metric and then publish an intent, open a window or run the pause or resume command.
 */
using System;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Diagnostics.Sinks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.AboutWindow;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.UpsellWindow;
using AppKit;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;
using NullGuard;
using ObjCRuntime;
using Serilog;
using Serilog.Events;
using Splat;

namespace Amazon.CloudDrive.Services.MenuBar
{
    /// <summary>
    /// Derives from NSObject so it can be set as an Objective-C menu delegate, expose [Export]
    /// selectors and use InvokeOnMainThread.
    /// </summary>
    public class MenuBarController : NSObject, IMenuBarController
    {
        private readonly IAppStatus _appStatus;
        private readonly IEventService _eventService;
        private readonly IAboutWindowService _aboutWindowService;
        private readonly IDiagnosticsWindowService _diagnosticWindowService;
        private readonly IAmazonLogs _logs;
        private readonly IWindowManager _windowManager;
        private readonly PauseTransferActivityCommand _pauseTransferActivityCommand;
        private readonly ResumeTransferActivityCommand _resumeTransferActivityCommand;
        /// <summary>
        /// Has no initial value, so a subscriber only sees open or close events raised after it
        /// subscribes.
        /// </summary>
        private readonly Subject<bool> _menuOpenedSubject;

        /// <summary>
        /// This field and _releaseNotesMainMenuItem are only assigned in AddApplicationMenu, and
        /// UpdateAppStatus dereferences both, so status updates must not run before Initialize.
        /// </summary>
        private NSMenuItem _pauseResumeMenuItem;
        private NSMenuItem _releaseNotesMainMenuItem;
        /// <summary>
        /// Stays null until Initialize builds the pop-up menu.
        /// </summary>
        [CanBeNull] private NSMenu _appMenu;

        /// <summary>
        /// Detail tag attached to the menu open and close metrics and to the buy-more-storage
        /// metric.
        /// </summary>
        private const string EventTag = "ContextMenu";
        private readonly UpsellWindowViewModel _upsellWindowViewModel;

        public MenuBarController([NotNull] IAppStatus appStatus, [NotNull] IEventService eventService,
            [NotNull] IAboutWindowService aboutWindowService,
            [NotNull] IDiagnosticsWindowService diagnosticWindowService,
            [NotNull] PauseTransferActivityCommand pauseTransferActivityCommand,
            [NotNull] ResumeTransferActivityCommand resumeTransferActivityCommand,
            [NotNull] IAmazonLogs logs,
            [NotNull] IWindowManager windowManager,
            [NotNull] UpsellWindowViewModel upsellWindowViewModel)
        {
            // Each dependency is checked at construction, so a null argument fails here and not
            // later inside a menu click handler.
            _appStatus = appStatus ?? throw new ArgumentNullException(nameof(appStatus));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            _aboutWindowService = aboutWindowService ?? throw new ArgumentNullException(nameof(aboutWindowService));
            _diagnosticWindowService = diagnosticWindowService ??
                                       throw new ArgumentNullException(nameof(diagnosticWindowService));
            _pauseTransferActivityCommand = pauseTransferActivityCommand ??
                                            throw new ArgumentNullException(nameof(pauseTransferActivityCommand));
            _resumeTransferActivityCommand = resumeTransferActivityCommand ??
                                             throw new ArgumentNullException(nameof(resumeTransferActivityCommand));
            _logs = logs ?? throw new ArgumentNullException(nameof(logs));
            _windowManager = windowManager ?? throw new ArgumentNullException(nameof(windowManager));
            _menuOpenedSubject = new Subject<bool>();
            // Both commands get their Metric set before PauseResumeApplication can first run them.
            _pauseTransferActivityCommand.Metric = BusinessMetrics.OverflowMenuClick;
            _resumeTransferActivityCommand.Metric = BusinessMetrics.OverflowMenuClick;
            _upsellWindowViewModel = upsellWindowViewModel ??
                                     throw new ArgumentNullException(nameof(upsellWindowViewModel));
        }

        /// <summary>
        /// Builds the pop-up menu first and then installs the main menu bar; calling this again
        /// would create new item instances and replace the application's MainMenu.
        /// </summary>
        public void Initialize()
        {
            AddApplicationMenu();
            AddOSMenuBar();
        }

        private void AddApplicationMenu()
        {
            // Starts with the Pause title and icon; UpdateAppStatus rewrites the title, image and
            // enabled state each time the menu opens.
            _pauseResumeMenuItem = new NSMenuItem(Strings.clouddrive_desktop_pause, delegate { PauseResumeApplication(); });
            _pauseResumeMenuItem.Image = NSImage.ImageNamed("pause-icon-gray16");
            _pauseResumeMenuItem.Image.Size = new CGSize(12f, 12f);
            // Identifier gives the item a stable name that does not depend on the localized title.
            _pauseResumeMenuItem.Identifier = "ProfileContextMenu_UploadStatus_Button";

            // The "," key equivalent combined with the Command mask set below gives Cmd+, for this
            // item. Its metric is YourAccountClick, while the main-menu Preferences item records
            // OverflowMenuClick.
            var preferencesMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_preferences, ",", delegate
            {
                App.AddBusinessMetric(BusinessMetrics.YourAccountClick, 1, "Preferences");
                App.EventService.Publish(new ShowPreferencesIntent());
            });
            preferencesMenuItem.Image = NSImage.ImageNamed("setting-icon-gray15");
            preferencesMenuItem.Image.Size = new CGSize(13f, 13f);
            preferencesMenuItem.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;
            preferencesMenuItem.Identifier = "ProfileContextMenu_Preferences_Button";

            var photosMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_photoslink, delegate
            {
                App.AddBusinessMetric(BusinessMetrics.YourAccountClick, 1, "OpenPhotosWebsite");
                App.EventService.Publish(new LaunchCloudDriveLinkIntent(CloudDriveLink.WebPhotos));
            });
            photosMenuItem.Image = NSImage.ImageNamed("photo-icon-gray15");
            photosMenuItem.Image.Size = new CGSize(13f, 13f);
            photosMenuItem.Identifier = "ProfileContextMenu_PhotosLink_Button";

            // One click records two metrics: an account click tagged "ManageStorage" and a
            // buy-more-storage click tagged with EventTag.
            var storageMenuItem = new NSMenuItem(Strings.clouddrive_desktop_preferences_manageStorage, delegate
            {
                App.AddBusinessMetric(BusinessMetrics.YourAccountClick, 1, "ManageStorage");
                App.AddBusinessMetric(BusinessMetrics.BuyMoreStorageButtonClicked, 1, EventTag);
                App.EventService.Publish(new LaunchCloudDriveLinkIntent(CloudDriveLink.ManageStorage));
            });
            storageMenuItem.Image = NSImage.ImageNamed("manage-storage-icon-gray");
            storageMenuItem.Image.Size = new CGSize(13f, 13f);
            storageMenuItem.Identifier = "ProfileContextMenu_ManageStorage_Button";

            var helpCenterMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_support_help, delegate
            {
                App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "HelpCenter");
                _eventService.Publish(new LaunchCloudDriveLinkIntent(CloudDriveLink.Help));
            });
            helpCenterMenuItem.Image = NSImage.ImageNamed("help-icon-gray15");
            helpCenterMenuItem.Image.Size = new CGSize(13f, 13f);
            helpCenterMenuItem.Identifier = "ProfileContextMenu_HelpCenter_Button";

            // Kept in a field because UpdateAppStatus enables or disables it from network
            // availability on every menu open.
            _releaseNotesMainMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_releasenotes, delegate
            {
                App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "ReleaseNotes");
                _eventService.Publish(new ShowReleaseNotesWindowIntent("ApplicationMenu"));
            });
            _releaseNotesMainMenuItem.Image = NSImage.ImageNamed("ic-notes-grey-16");
            _releaseNotesMainMenuItem.Image.Size = new CGSize(13f, 13f);
            _releaseNotesMainMenuItem.Identifier = "ProfileContextMenu_ReleaseNotes_Button";

            var sendFeedbackMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_support_sendfeedback,
                delegate
                {
                    App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "SendFeedback");
                    // Publishes the feedback link intent first and then hands the logs off for
                    // processing.
                    _eventService.Publish(
                        new LaunchCloudDriveLinkIntent(CloudDriveLink.GetLinkForSendFeedback()));
                    _logs.SendLogsForProcessing();
                });
            sendFeedbackMenuItem.Image = NSImage.ImageNamed("icon-feedback-grey-16");
            sendFeedbackMenuItem.Image.Size = new CGSize(13f, 13f);
            sendFeedbackMenuItem.Identifier = "ProfileContextMenu_SendFeedback_Button";

            var aboutMenuItem =
                new NSMenuItem(Strings.clouddrive_desktop_contextmenu_support_about, delegate
                {
                    App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "About");
                    _aboutWindowService.Show();
                });
            aboutMenuItem.Image = NSImage.ImageNamed("about-grey16");
            aboutMenuItem.Image.Size = new CGSize(13f, 13f);
            aboutMenuItem.Identifier = "ProfileContextMenu_About_Button";

            // With the Command mask below, this item answers Cmd+Q.
            var quitMenuItem = new NSMenuItem(Strings.clouddrive_desktop_mac_quit, "q", delegate
            {
                App.AddBusinessMetric(BusinessMetrics.YourAccountClick, 1, "QuitAmazonDrive");
                ShutdownApplication();
            });
            quitMenuItem.Image = NSImage.ImageNamed("exit-icon-gray17");
            quitMenuItem.Image.Size = new CGSize(13f, 13f);
            quitMenuItem.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;
            quitMenuItem.Identifier = "ProfileContextMenu_QuitApplication_Button";

            _appMenu = new NSMenu();
            // With auto-enabling off, AppKit does not validate these items against the responder
            // chain, so the Enabled values set in UpdateAppStatus are the ones shown.
            _appMenu.AutoEnablesItems = false;
            // Routes the NSMenuDelegate callbacks (menuWillOpen:, menuDidClose:) to this object's
            // exported methods. The delegate is held weakly, so the menu does not keep the
            // controller alive.
            _appMenu.WeakDelegate = this;
            // Separators split the items into groups: transfer and preferences, web links, info
            // and feedback, then quit.
            _appMenu.AddItem(_pauseResumeMenuItem);
            _appMenu.AddItem(preferencesMenuItem);
            _appMenu.AddItem(NSMenuItem.SeparatorItem);
            _appMenu.AddItem(photosMenuItem);
            _appMenu.AddItem(storageMenuItem);
            _appMenu.AddItem(helpCenterMenuItem);
            _appMenu.AddItem(NSMenuItem.SeparatorItem);
            _appMenu.AddItem(_releaseNotesMainMenuItem);
            _appMenu.AddItem(sendFeedbackMenuItem);
            _appMenu.AddItem(aboutMenuItem);
            _appMenu.AddItem(NSMenuItem.SeparatorItem);
            _appMenu.AddItem(quitMenuItem);
        }

        private void AddOSMenuBar()
        {
            // Replaces the application's whole main menu, so any menu bar set up earlier is
            // discarded.
            var mainMenu = new NSMenu();
            NSApplication.SharedApplication.MainMenu = mainMenu;

            // macOS shows the first main-menu item under the application's name, so this item
            // needs no title.
            var appMenuMainItem = new NSMenuItem();

            mainMenu.AddItem(appMenuMainItem);

            var appMenu = new NSMenu();
            appMenuMainItem.Submenu = appMenu;
            // Auto-enabling is off, so every item in this submenu stays enabled regardless of
            // window focus.
            appMenu.AutoEnablesItems = false;

            // A separate About item is built here because an NSMenuItem can belong to only one
            // menu, so the pop-up menu's instance cannot be reused.
            var aboutMenuItem =
                new NSMenuItem(Strings.clouddrive_desktop_contextmenu_support_about, delegate
                {
                    App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "About");
                    _aboutWindowService.Show();
                });
            appMenu.AddItem(aboutMenuItem);
            appMenu.AddItem(NSMenuItem.SeparatorItem);

            var preferencesMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_preferences, ",", delegate
            {
                App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "Preferences");
                App.EventService.Publish(new ShowPreferencesIntent());
            });
            preferencesMenuItem.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;
            appMenu.AddItem(preferencesMenuItem);

            var helpCenterMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_support_help, delegate
            {
                App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "HelpCenter");
                _eventService.Publish(new LaunchCloudDriveLinkIntent(CloudDriveLink.Help));
            });
            appMenu.AddItem(helpCenterMenuItem);

            var sendFeedbackMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_support_sendfeedback,
                delegate
                {
                    App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "SendFeedback");
                    _eventService.Publish(
                        new LaunchCloudDriveLinkIntent(CloudDriveLink.GetLinkForSendFeedback()));
                    _logs.SendLogsForProcessing();
                });
            appMenu.AddItem(sendFeedbackMenuItem);

            // Unlike the pop-up menu's release-notes item, this one is not kept in a field, so
            // network availability never disables it.
            var releaseNotesMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_releasenotes, delegate
            {
                App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "ReleaseNotes");
                _eventService.Publish(new ShowReleaseNotesWindowIntent("ApplicationMenu"));
            });
            appMenu.AddItem(releaseNotesMenuItem);

            appMenu.AddItem(NSMenuItem.SeparatorItem);

            // Cmd+Shift+W closes every window through the window manager rather than only the key
            // window.
            var closeWindowItem =
                new NSMenuItem(Strings.clouddrive_desktop_menu_closewindow, "w",
                delegate { _windowManager.CloseAll(); });
            closeWindowItem.KeyEquivalentModifierMask =
                NSEventModifierMask.CommandKeyMask | NSEventModifierMask.ShiftKeyMask;
            appMenu.AddItem(closeWindowItem);

            appMenu.AddItem(NSMenuItem.SeparatorItem);

            var quitMenuItem = new NSMenuItem(Strings.clouddrive_desktop_mac_quit, "q", delegate
            {
                App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "QuitAmazonDrive");
                ShutdownApplication();
            });
            quitMenuItem.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;
            appMenu.AddItem(quitMenuItem);

            // Edit menu.
            var editMenuItem = new NSMenuItem(Strings.clouddrive_desktop_menu_edit);
            mainMenu.AddItem(editMenuItem);

            var editMenu = new NSMenu(Strings.clouddrive_desktop_menu_edit);
            editMenuItem.Submenu = editMenu;
            // Auto-enabling is on here, so each Edit item is enabled only while something in the
            // responder chain, such as a focused text field, handles its action.
            editMenu.AutoEnablesItems = true;

            // No target is set, so the cut: action goes to the first responder. The same holds for
            // copy: and paste: below.
            var cutMenuItem = new NSMenuItem(Strings.clouddrive_desktop_menu_cut, "x")
            {
                Action = new Selector("cut:"),
                KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask
            };
            editMenu.AddItem(cutMenuItem);

            var copyMenuItem = new NSMenuItem(Strings.clouddrive_desktop_menu_copy, "c")
            {
                Action = new Selector("copy:"),
                KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask
            };
            editMenu.AddItem(copyMenuItem);

            var pasteMenuItem = new NSMenuItem(Strings.clouddrive_desktop_menu_paste, "v")
            {
                Action = new Selector("paste:"),
                KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask
            };
            editMenu.AddItem(pasteMenuItem);

            // Window menu.
            var windowMenuItem = new NSMenuItem(Strings.clouddrive_desktop_menu_window);
            mainMenu.AddItem(windowMenuItem);

            // AutoEnablesItems is left at its default for this submenu.
            var windowMenu = new NSMenu(Strings.clouddrive_desktop_menu_window);

            windowMenuItem.Submenu = windowMenu;

            var minimizeMenuItem = new NSMenuItem(Strings.clouddrive_desktop_menu_minimize, "m",
                delegate { NSApplication.SharedApplication.SendAction(new Selector("performMiniaturize:"), null, this); });
            minimizeMenuItem.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;
            windowMenu.AddItem(minimizeMenuItem);
        }

        /// <summary>
        /// The selector name must match NSMenuDelegate's menuWillOpen:. Only _appMenu has this
        /// object as its delegate, so only that menu triggers this method.
        /// </summary>
        [Export("menuWillOpen:")]
        private void OnMenuWillShow([NotNull] NSMenu menu)
        {
            App.AddBusinessMetric(BusinessMetrics.WindowOpened, 1, EventTag);
            _menuOpenedSubject.OnNext(true);
            // The refresh runs off the main thread so opening the menu is not blocked. The item is
            // updated from the current state first, then again after UpdateStatus, so the
            // refreshed state replaces the first one while the menu is open.
            System.Threading.Tasks.Task.Run(() =>
            {
                UpdateAppStatus(_appStatus);
                _appStatus.UpdateStatus();
                UpdateAppStatus(_appStatus);
            });
        }

        [Export("menuDidClose:")]
        private void OnMenuClose([NotNull] NSMenu menu)
        {
            // Emits false so MenuOpen subscribers see each open matched by a close.
            App.AddBusinessMetric(BusinessMetrics.WindowClosed, 1, EventTag);
            _menuOpenedSubject.OnNext(false);
        }

        /// <summary>
        /// Works out the title, image and enabled flag off the main thread, then applies them on
        /// the main thread. Example: GlobalState Paused gives the Resume text, the ResumeGray16
        /// image and an enabled item. Transitioning, Stopped or ForceStopped leave the text empty
        /// and the pause image set, with the item disabled. Any other state value throws
        /// NotImplementedException.
        /// </summary>
        private void UpdateAppStatus([NotNull] IAppStatus appStatus)
        {
            bool isEnabled = true;
            string menuItemText = string.Empty;
            NSImage menuImage = Images.Assets[ImageType.PauseGray16];

            switch (appStatus.WorkersStateMachine.GlobalState)
            {
                case AggregatedWorkerState.Transitioning:
                case AggregatedWorkerState.Stopped:
                case AggregatedWorkerState.ForceStopped:
                    isEnabled = false;
                    break;

                case AggregatedWorkerState.Running:
                    isEnabled = true;
                    menuItemText = Strings.clouddrive_desktop_pause;
                    menuImage = Images.Assets[ImageType.PauseGray16];
                    break;

                case AggregatedWorkerState.Paused:
                    isEnabled = true;
                    menuItemText = Strings.clouddrive_desktop_resume;
                    menuImage = Images.Assets[ImageType.ResumeGray16];
                    break;

                default:
                    throw new NotImplementedException(
                        $"Not handled Global Worker State: {appStatus.WorkersStateMachine.GlobalState}");
            }

            // AppKit objects are changed on the main thread; InvokeOnMainThread waits until the
            // block has run there.
            InvokeOnMainThread(() =>
            {
                _pauseResumeMenuItem.Title = menuItemText;
                _pauseResumeMenuItem.Enabled = isEnabled;
                _pauseResumeMenuItem.Image = menuImage;
                // Reads the field rather than the parameter. Release notes are clickable only
                // while the network is available.
                _releaseNotesMainMenuItem.Enabled = _appStatus.IsNetworkAvailable;
            });
        }

        private void ShutdownApplication()
        {
            // The shutdown service is looked up in Splat's Locator at click time instead of being
            // injected in the constructor.
            var sm = Locator.Current.GetService<IAppShutdown>();
            sm.Quit();
        }

        /// <summary>
        /// Reads the state at click time. Only Paused runs the resume command, and every other
        /// state, such as Running, runs the pause command.
        /// </summary>
        private void PauseResumeApplication()
        {
            if (_appStatus.WorkersStateMachine.GlobalState == AggregatedWorkerState.Paused)
            {
                // Both commands are executed with a null parameter.
                _resumeTransferActivityCommand.Execute(null);
            }
            else
            {
                _pauseTransferActivityCommand.Execute(null);
            }
        }

        /// <summary>
        /// Null until Initialize has run.
        /// </summary>
        [CanBeNull] public NSMenu AppMenu => _appMenu;

        /// <summary>
        /// Exposes the subject typed as IObservable&lt;bool&gt;. It emits true when the pop-up menu
        /// opens and false when it closes.
        /// </summary>
        public IObservable<bool> MenuOpen => _menuOpenedSubject;
    }
}
