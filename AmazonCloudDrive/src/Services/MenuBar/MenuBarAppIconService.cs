/*
 * Drives the menu bar status item on the main thread. The constructor only stores dependencies;
 * Initialize builds the status item view controller, and the other methods forward to it, so
 * Initialize must run first or they fail on a null controller. SwitchMode and ShowStatusWindow use
 * InvokeOnMainThread, which blocks the caller until the work has run, whereas ShowBalloonTip
 * queues its work and returns at once.
 */
using AppKit;
using Foundation;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.PopupNotificationCenter;

namespace Amazon.CloudDrive.Services.MenuBar
{
    public class MenuBarAppIconService : NSObject, IAppIconService
    {
        private readonly IAppStatus _appStatus;
        private readonly IMenuBarController _preLoadedMenuBarController;
        private readonly MenuBarController _menuBarController;
        private readonly Mutable<IPopupNotificationCenter> _popupNotificationCenterMutable;
        private readonly IEnvironment _environment;

        /// <summary>
        /// Assigned only inside Initialize and never reset, so it stays null until that call has
        /// run on the main thread.
        /// </summary>
        private MenuBarStatusItemViewController _menuBarStatusItemViewController;

        public MenuBarAppIconService(IAppStatus appStatus, MenuBarController menuBarController, PreloadedMenuBarController preLoadedMenuBarController, Mutable<IPopupNotificationCenter> popupNotificationCenterMutable, IEnvironment environment)
        {
            Guard.AgainstNull(appStatus);
            Guard.AgainstNull(menuBarController);
            Guard.AgainstNull(preLoadedMenuBarController);
            Guard.AgainstNull(popupNotificationCenterMutable);
            Guard.AgainstNull(environment);

            _appStatus = appStatus;
            _preLoadedMenuBarController = preLoadedMenuBarController;
            _menuBarController = menuBarController;
            _popupNotificationCenterMutable = popupNotificationCenterMutable;
            _environment = environment;
        }

        public void Initialize()
        {
            InvokeOnMainThread(() =>
            {
                // Created on the main thread because it builds AppKit UI, which must be touched
                // only from that thread.
                _menuBarStatusItemViewController = new MenuBarStatusItemViewController(_appStatus, _preLoadedMenuBarController, _menuBarController, _popupNotificationCenterMutable, _environment);
            });
        }

        public void SwitchMode(AppMode mode)
        {
            InvokeOnMainThread(() =>
            {
                _menuBarStatusItemViewController.SwitchMode(mode);
            });
        }

        /// <summary>
        /// The timeout is passed through unchanged to the view controller, which alone decides how
        /// it is used.
        /// </summary>
        public void ShowBalloonTip(string title, string message, int timeout = 7000)
        {
            Guard.AgainstNull(title);
            Guard.AgainstNull(message);

            // Queued rather than awaited, so a caller on a background thread continues before the
            // tip appears; null arguments are still rejected at once by the guards above.
            BeginInvokeOnMainThread(() =>
            {
                _menuBarStatusItemViewController.ShowBalloonTip(title, message, timeout);
            });
        }

        public void ShowStatusWindow()
        {
            InvokeOnMainThread(() =>
            {
                _menuBarStatusItemViewController.ShowStatusPopup();
            });
        }
    }
}
