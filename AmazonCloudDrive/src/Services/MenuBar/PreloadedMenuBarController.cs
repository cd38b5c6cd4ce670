/*
 * Builds the minimal menu used before the full controller takes over. It is a status item menu
 * with a hidden, disabled status line, plus About and Quit. It also installs an application main
 * menu with Edit and Window items so standard shortcuts work. Initialize must run before AppMenu
 * is read; it subscribes to status changes and sets this object as the menu delegate. Menu open
 * and close callbacks are relayed through MenuOpen as true and false. Dispose releases the menu
 * and the status subscription.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.AboutWindow;
using JetBrains.Annotations;
using Serilog.Events;
using Splat;
using System.Reactive.Subjects;

namespace Amazon.CloudDrive.Services.MenuBar
{
	public class PreloadedMenuBarController : NSObject, IMenuBarController
	{
		private readonly IAboutWindowService _aboutWindowService;
		private readonly IAppStatus _appStatus;

		/// <summary>
		/// Null until Initialize runs.
		/// </summary>
		private NSMenu _appMenu;
		private NSMenuItem _appStatusMenuItem;
		private IDisposable _appStatusChangedSubscription;
        /// <summary>
        /// Emits true when the menu opens and false when it closes.
        /// </summary>
        private readonly Subject<bool> _menuOpenedSubject;

		public PreloadedMenuBarController([NotNull] IAppStatus appStatus,
										  [NotNull] IAboutWindowService aboutWindowService)
		{
			if (appStatus == null) throw new ArgumentNullException("appStatus");
			if (aboutWindowService == null) throw new ArgumentNullException("aboutWindowService");

            _menuOpenedSubject = new Subject<bool>();

			_appStatus = appStatus;
			_aboutWindowService = aboutWindowService;
		}

		public void Initialize()
		{
			_appMenu = new NSMenu();
			// The placeholder title is replaced by UpdateAppStatus at the end of Initialize. The
			// item stays hidden unless there is a status message.
			_appStatusMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_message_nonetwork)
			{
				Enabled = false,
				Hidden = true,
			};

			// The delegate makes AppKit call the menuWillOpen: and menuDidClose: exports below.
			_appMenu.WeakDelegate = this;
			_appMenu.AddItem(_appStatusMenuItem);
			_appMenu.AddItem(new NSMenuItem(Strings.clouddrive_desktop_contextmenu_support_about, (s, e) =>
			{
				App.AddBusinessMetric(BusinessMetrics.TaskbarClick, 1, eventTag: "About");
				_aboutWindowService.Show();
			}));

			_appMenu.AddItem(new NSMenuItem(Strings.clouddrive_desktop_mac_quit, (s, e) =>
			{
				App.AddBusinessMetric(BusinessMetrics.TaskbarClick, 1, eventTag: "QuitAmazonDrive");
				ShutdownApplication(_appMenu);
			}));

			// Subscribing and then calling once shows the current status without waiting for the
			// first change.
			_appStatusChangedSubscription = _appStatus.Changed.Subscribe(UpdateAppStatus);
			UpdateAppStatus(_appStatus);

			// Each Initialize call also replaces the application's main menu.
			AddApplicationMenu();
		}

		private void AddApplicationMenu()
		{
			//
			// Create an application menu at the top, which is required for Command-V and Command-C
			// to work for paste/copy.
			//
			var mainMenu = new NSMenu();
			// Replaces whatever main menu the application had.
			NSApplication.SharedApplication.MainMenu = mainMenu;

			var appMenu = new NSMenuItem();
			mainMenu.AddItem(appMenu);
			var appSubmenu = new NSMenu();
			appMenu.Submenu = appSubmenu;
			appSubmenu.AddItem(new NSMenuItem(Strings.clouddrive_desktop_contextmenu_support_about, (s, e) =>
			{
				App.AddBusinessMetric(BusinessMetrics.TaskbarClick, 1, eventTag: "About");
				_aboutWindowService.Show();
			}));

			appSubmenu.AddItem(new NSMenuItem(Strings.clouddrive_desktop_mac_quit, (s, e) =>
			{
				App.AddBusinessMetric(BusinessMetrics.TaskbarClick, 1, eventTag: "QuitAmazonDrive");
				ShutdownApplication(_appMenu);
			}));

			//
			// Edit Menu.
			//
			var editMenu = new NSMenuItem(Strings.clouddrive_desktop_menu_edit);
			mainMenu.AddItem(editMenu);
			var editSubmenu = new NSMenu(Strings.clouddrive_desktop_menu_edit);
			editMenu.Submenu = editSubmenu;

			// Sends the action with a null target, so AppKit routes it through the responder chain
			// to the focused control; Command+X triggers it.
			var cut = new NSMenuItem(Strings.clouddrive_desktop_menu_cut, "x", (s, e) => NSApplication.SharedApplication.SendAction(new Selector("cut:"), null, this));
			cut.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;
			editSubmenu.AddItem(cut);

			var copy = new NSMenuItem(Strings.clouddrive_desktop_menu_copy, "c", (s, e) => NSApplication.SharedApplication.SendAction(new Selector("copy:"), null, this));
			copy.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;
			editSubmenu.AddItem(copy);

			var paste = new NSMenuItem(Strings.clouddrive_desktop_menu_paste, "v", (s, e) => NSApplication.SharedApplication.SendAction(new Selector("paste:"), null, this));
			paste.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;
			editSubmenu.AddItem(paste);

			var windowMenu = new NSMenuItem(Strings.clouddrive_desktop_menu_window);
			mainMenu.AddItem(windowMenu);
			var windowSubmenu = new NSMenu(Strings.clouddrive_desktop_menu_window);
			windowMenu.Submenu = windowSubmenu;

			// Sends performMiniaturize: through the responder chain, so Command+M minimizes the
			// key window.
			var minimize = new NSMenuItem(Strings.clouddrive_desktop_menu_minimize, "m", (s, e) => NSApplication.SharedApplication.SendAction(new Selector("performMiniaturize:"), null, this));
			minimize.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;
			windowSubmenu.AddItem(minimize);
		}

		[Export("menuWillOpen:")]
		private void OnMenuWillShow(NSMenu menu)
		{
			_menuOpenedSubject.OnNext(true);
		}

		[Export("menuDidClose:")]
		private void OnMenuClose(NSMenu menu)
		{
			_menuOpenedSubject.OnNext(false);
		}

		public void Dispose()
		{
			_appMenu?.Dispose();
			_appStatusChangedSubscription?.Dispose();
		}

		private void UpdateAppStatus(IAppStatus status)
		{
			// The text is read on the calling thread, and only the menu item update is marshalled
			// to the main thread.
			var statusText = _appStatus.GetNotificationMessage().Message;
			InvokeOnMainThread(() =>
			{
				_appStatusMenuItem.Title = statusText;
				// Hidden for a null or empty message, so the menu never shows a blank line.
				_appStatusMenuItem.Hidden = string.IsNullOrEmpty(statusText);
			});
		}

		private void ShutdownApplication(NSObject sender)
		{
			// Resolved when Quit is clicked rather than at construction.
			var shutdown = Locator.Current.GetService<IAppShutdown>();
			shutdown.Quit();
		}

		public NSMenu AppMenu => _appMenu;

        public IObservable<bool> MenuOpen => _menuOpenedSubject;
	}
}
