/*
 * Drives the macOS menu bar status item: it creates a square item, keeps its icon and tooltip in
 * step with the app status stream, and re-renders the colored icon when the system theme changes.
 * The item starts with a preloaded controller's menu attached. SwitchMode swaps in the full
 * MenuBarController and removes the menu, so a click calls MenuButtonClick and opens the status
 * popup. That first swap also wires the popup notification center, whose unread count draws a
 * badged icon. UI writes go through InvokeOnMainThread, and customer settings are resolved once,
 * after sign-in, into a static shared under a lock.
 */
using AppKit;
using Autofac;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Story;
using Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.StatusPopup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using JetBrains.Annotations;
using Serilog.Events;
using Splat;

namespace Amazon.CloudDrive.Services.MenuBar
{
	public class MenuBarStatusItemViewController : NSViewController, INSPopoverDelegate
	{
		/// <summary>
		/// Used both to register the theme observer and in the Export attribute on ThemeChanged, so
		/// the two must stay identical.
		/// </summary>
		private const string AppleThemeChangedSelectorKey = "themeChanged:";

		/// <summary>
		/// Every icon passed to UpdateIcon needs an entry here, or the indexer throws. Only the
		/// unread icon carries separate light and dark images; the others are templated.
		/// </summary>
		private static readonly Dictionary<NotificationIcon, IMenuBarImage> IconMap = new Dictionary<NotificationIcon, IMenuBarImage>
		{
			{NotificationIcon.Processing, new TemplatedMenuBarImage("sync_mac_blk")},
			{NotificationIcon.Synced, new TemplatedMenuBarImage("complete_mac_blk")},
			{NotificationIcon.Errored, new TemplatedMenuBarImage("alert_mac_blk")},
			{NotificationIcon.Paused, new TemplatedMenuBarImage("pause_mac_blk")},
			{NotificationIcon.Idle, new TemplatedMenuBarImage("idle_mac_blk")},
			{NotificationIcon.NoNetwork, new TemplatedMenuBarImage("error2_mac_blk")},
			{NotificationIcon.UnreadNotifications, new ColoredMenuBarImage("unread_noti_mac_red_light", "unread_noti_mac_red_dark")}
		};

		private static readonly NSString AppleThemeChangedKey = new NSString("AppleInterfaceThemeChangedNotification");
		/// <summary>
		/// Static and shared by all instances. It stays null until a status change or badge update
		/// sees a signed-in customer, and until then messages are built without settings.
		/// </summary>
		private static ICustomerSettings _customerSettings;

		private readonly IAppStatus _appStatus;
		private readonly StatusPopupWindowService _statusPopupWindowService;
		private readonly MenuBarController _menuBarController;
		private readonly Mutable<IPopupNotificationCenter> _popupNotificationCenterMutable;
		private readonly IEnvironment _environment;
		private readonly CompositeDisposable _scope;
		private static object _customerSettingsLock = new object();
		private NSStatusItem _statusBarItem;
		/// <summary>
		/// Last message applied to the UI, written only inside main-thread callbacks and null
		/// before the first status change.
		/// </summary>
		private StatusNotificationMessage _currentMenubarStatusMessage;
		/// <summary>
		/// Stays null until SetupPopupNotificationCenter obtains an instance; while null,
		/// UpdateIcon sets the unread icon directly.
		/// </summary>
		private IPopupNotificationCenter _popupNotificationCenter;
		private IDisposable _menuOpenedSubscription;
		/// <summary>
		/// Starts as the preloaded controller and is replaced by the full controller on the first
		/// SwitchMode.
		/// </summary>
		private IMenuBarController _menuController;

		public NSView StatusItemView => _statusBarItem?.Button;

		private NSPopover _popover;
		/// <summary>
		/// Token for the observer that closes the callout; it is removed and cleared in DidClose.
		/// </summary>
		private NSObject _popoverObserverToken;

		public MenuBarStatusItemViewController([NotNull] IAppStatus appStatus,
											   [NotNull] IMenuBarController preLoadedMenuController,
											   [NotNull] MenuBarController menuBarController,
											   [NotNull] Mutable<IPopupNotificationCenter> popupNotificationCenterMutable,
											   [NotNull] IEnvironment environment)
		{
			if (appStatus == null) throw new ArgumentNullException("appStatus");
			if (preLoadedMenuController == null) throw new ArgumentNullException("preLoadedMenuController");
			if (menuBarController == null) throw new ArgumentNullException("menuBarController");
			if (popupNotificationCenterMutable == null) throw new ArgumentNullException("popupNotificationCenterMutable");
			if (environment == null) throw new ArgumentNullException("environment");
			
			_appStatus = appStatus;
			_menuBarController = menuBarController;
			_menuController = preLoadedMenuController;
			// Must run before AppMenu is read below, because the preloaded controller builds its
			// menu in Initialize.
			_menuController.Initialize();
			
			_popupNotificationCenterMutable = popupNotificationCenterMutable;
			_environment = environment;

			_statusBarItem = NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Square);
			// _currentMenubarStatusMessage is still null here, so the first status change will
			// update both icon and tooltip.
			UpdateIcon(appStatus.GetNotificationMessage().Icon);
			_statusBarItem.Menu = _menuController.AppMenu;
			
			_statusPopupWindowService = Locator.Current.GetService<StatusPopupWindowService>();

			// Dispose repeats this same version check, so the observer is removed only when it was
			// added.
			if (_environment.OSVersion >= Constants.Mojave)
			{
				// Listen for theme switching events. Helps us switch out menubar images for 
				// dark mode. 
				NSDistributedNotificationCenter.DefaultCenter.AddObserver(this,
					new Selector(AppleThemeChangedSelectorKey),
					AppleThemeChangedKey,
					null);


			}

			_scope = new CompositeDisposable();
			// The subscription lives in _scope and ends in Dispose; emissions may arrive on any
			// thread, which is why UpdateAppStatus marshals to the main thread.
			appStatus.Changed.Subscribe(UpdateAppStatus).WithScope(_scope);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Get rid of the subscriptions
				_menuOpenedSubscription?.Dispose();
				_scope.Dispose();
				try
				{
					// Remove the observers
					if (_environment.OSVersion >= Constants.Mojave)
					{
						// A failure here is logged rather than thrown, so disposal still
						// completes.
						NSDistributedNotificationCenter.DefaultCenter.RemoveObserver(this, AppleThemeChangedKey, null);
					}
				}
				catch (Exception e)
				{
					App.Logger.Error(e, $"Failed to remove kvo observer for '{AppleThemeChangedKey}'");
				}
			}
		}

		/// <summary>
		/// Reached only after SwitchMode sets this selector as the button action and clears the
		/// menu; before that, a click opens the menu.
		/// </summary>
		[Export("menuButtonClicked:")]
		public void MenuButtonClick(NSObject sender)
		{
			// We always want to show the status popup, not the menu
			// when the user does the primary interaction. 
			App.AddBusinessMetric(BusinessMetrics.TaskbarClick, 1);
			ShowStatusPopup();
		}

		[Export(AppleThemeChangedSelectorKey)]
		public void ThemeChanged(NSObject change)
		{
			// Only update when the current icon is a 
			// colored image. If it's templated, we'll 
			// Get it for free.
			if (_currentMenubarStatusMessage != null &&
				IconMap[_currentMenubarStatusMessage.Icon] is ColoredMenuBarImage)
			{
				NSUserDefaults.StandardUserDefaults.Synchronize();
				// Theme notifications can arrive off the main thread, and the image must be set on
				// it.
				InvokeOnMainThread(() => { UpdateIcon(_currentMenubarStatusMessage.Icon); });
			}
		}

		private void UpdateAppStatus(IAppStatus appStatus)
		{
			if (appStatus.IsCustomerSignedIn &&
				_customerSettings == null)
			{
				// The second null check inside the lock means two threads passing the outer check
				// still resolve the settings only once.
				lock (_customerSettingsLock)
				{
					if (_customerSettings == null)
					{
						_customerSettings = Locator.CurrentMutable.GetService<ICustomerSettings>();
					}
				}
			}

			var newMenubarStatusMessage = appStatus.GetNotificationMessage(_customerSettings);
			// Skips all UI work when the message is unchanged.
			if (_currentMenubarStatusMessage != newMenubarStatusMessage)
			{
				InvokeOnMainThread(() =>
				{
					// Icon and text are compared separately so only the changed part is touched;
					// on the first call the null-conditional yields null, which differs from any
					// value, so both are applied.
					if (_currentMenubarStatusMessage?.Icon != newMenubarStatusMessage.Icon)
					{
						UpdateIcon(newMenubarStatusMessage.Icon);
					}

					if (_currentMenubarStatusMessage?.Message != newMenubarStatusMessage.Message)
					{
						// A null or empty message gives the no-status tooltip; otherwise the
						// message is formatted into the status template.
						var toolTip = string.IsNullOrEmpty(newMenubarStatusMessage.Message)
							? Strings.clouddrive_desktop_contextmenu_hover_no_status_message
							: string.Format(Strings.clouddrive_desktop_contextmenu_hover_status_message, newMenubarStatusMessage.Message);
						_statusBarItem.Button.ToolTip = toolTip;
					}

					// Assigned last because the checks above compare against the previous value.
					_currentMenubarStatusMessage = newMenubarStatusMessage;
				});
			}
		}

		private void UpdateIcon(NotificationIcon icon)
		{
			try
			{
				// When we're using this icon, all other icon changes
				// will occur after the popover is open. 
				if (icon != NotificationIcon.UnreadNotifications || 
					_popupNotificationCenter == null)
				{
					_statusBarItem.Button.Image = IconMap[icon].GetImage();
				}
			}
			catch (Exception e)
			{
				// There can be some instances where this card could fail.
				// We'd rather not crash the application though if this fails. 
				App.Logger.Error(e, "Failed to determine system theme. Falling back to dark icon. ");
				// The fallback sets the same image again without the unread check. If GetImage
				// fails again, that error is logged and the current image is kept.
				try
				{
					_statusBarItem.Button.Image = IconMap[icon].GetImage();
				}
				catch (Exception fallbackError)
				{
					App.Logger.Error(fallbackError, "Failed to set menu bar icon.");
				}
			}
		}


		public void ShowStatusPopup()
		{
			_statusPopupWindowService.ShowRelativeTo(_statusBarItem.Button);
		}

		public void SwitchMode(AppMode mode)
		{
			// Runs on every call, even when the full controller is already current.
			_menuBarController.Initialize();
			// True only on the first call; later calls only rebind the click action and menu-open
			// subscription.
			if (_menuController != _menuBarController)
			{
				var oldController = _menuController;
				_menuController = _menuBarController;
				// Disposing the preloaded controller releases its menu and its status
				// subscription.
				oldController.Dispose();

				var menu = _statusBarItem.Menu;
				menu?.Dispose();

				// Only if we're switching from the PreloadedMenuController do we
				// need to do this.
				SetupPopupNotificationCenter();
			}

			// With no menu attached, a click goes to the button action instead of opening a menu.
			_statusBarItem.Menu = null;
			// On each menu open the icon is re-applied from the current message. The field is
			// reassigned on every call to SwitchMode.
			_menuOpenedSubscription = _menuController.MenuOpen.Subscribe(_ =>
			{
				UpdateIcon(_currentMenubarStatusMessage.Icon);
			});

			// Matches the Export name on MenuButtonClick.
			_statusBarItem.Button.Action = new Selector("menuButtonClicked:");
			_statusBarItem.Button.Target = this;
		}

		private void SetupPopupNotificationCenter()
		{
			if (_popupNotificationCenter == null)
			{
				// If this yields null, no badge subscription is made, and the setup is not retried
				// later.
				_popupNotificationCenter = _popupNotificationCenterMutable.TryInvoke();
				if (_popupNotificationCenter != null)
				{
					// Publish and elapse events are merged, then sampled, so at most one recount
					// runs per two-second window. For example, ten notifications arriving within
					// two seconds cause a single UpdateBadgeCount.
					_popupNotificationCenter
						.NotificationPublished
						.Merge(_popupNotificationCenter.NotificationElapsed)
						.Sample(TimeSpan.FromSeconds(2))
						.Subscribe(_ =>
						{
							UpdateBadgeCount();
						})
						.WithScope(_scope);

					// Draws the badge at once if the unread state is already showing, instead of
					// waiting for the next notification event.
					if (_currentMenubarStatusMessage.Icon == NotificationIcon.UnreadNotifications)
					{
						UpdateBadgeCount();
					}
				}
			}
		}

		public void ShowBalloonTip(string title, string message, int timeout)
		{
			if (title == null) throw new ArgumentNullException("title");
			if (message == null) throw new ArgumentNullException("message");
			
			var appIconCalloutView = new AppIconCalloutView(title, message, timeout, NSImage.ImageNamed("CD-icon"));

			var vc = new NSViewController
			{
				View = appIconCalloutView
			};

			_popover = new NSPopover
			{
				ContentViewController = vc,
				WeakDelegate = this // force delegate to self so will get the popoverDidClose event
			};

			// Posting this event closes the callout; closing then triggers DidClose through the
			// delegate.
			_popoverObserverToken =
				NSNotificationCenter.DefaultCenter.AddObserver(Constants.ClosePopoverCalloutEvent,
															   notify =>
															   {
																   if (_popover != null)
																   {
																	   _popover.PerformClose(this);
																   }
															   });

			_popover.Show(CGRect.Empty, _statusBarItem.Button, NSRectEdge.MinYEdge);
		}

		/// <summary>
		/// Called because the popover's delegate is this controller.
		/// </summary>
		[Export("popoverDidClose:")]
		private void DidClose(NSNotification notification)
		{
			if (_popoverObserverToken != null)
			{
				// The observer is removed before its token is disposed, so the close handler
				// cannot fire against a disposed popover.
				NSNotificationCenter.DefaultCenter.RemoveObserver(_popoverObserverToken);
			}

			notification?.Dispose();

			_popoverObserverToken?.Dispose();
			_popoverObserverToken = null;

			_popover?.Dispose();
			// Cleared so the close handler's null check skips any later event.
			_popover = null;
		}

		private void UpdateBadgeCount()
		{
			if (_appStatus.IsCustomerSignedIn &&
				_customerSettings == null)
			{
				lock (_customerSettingsLock)
				{
					if (_customerSettings == null)
					{
						_customerSettings = Locator.CurrentMutable.GetService<ICustomerSettings>();
					}
				}
			}

			// Update notifications icon. 
			if (_customerSettings?.EnableNotificationBadging ?? false)
			{
				// Counts only new notifications that are neither ThisDay nor Stories; for example,
				// three new ones including one ThisDay give 2.
				var unreadCount = _popupNotificationCenter.Notifications
														  .Count(n => n.IsNew && 
																	  !(n is ThisDayNotification) &&
																	  !(n is StoriesNotification));
				if (unreadCount > 0)
				{
					InvokeOnMainThread(() => 
					{
						// The badge is drawn at the size of the current item image.
						_statusBarItem.Button.Image = BadgedIcon.DrawBadge(unreadCount, _statusBarItem.Image.Size);
					});
				}
			}
		}
	}
}
