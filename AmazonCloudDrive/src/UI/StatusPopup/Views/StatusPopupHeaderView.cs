/*
 * Builds the header strip of the status popup. A logo image sits on the left, and a horizontal
 * stack on the right holds a backup button and an avatar button that opens the app menu. The
 * constructor requires both services, then lays out the subviews with explicit constraints,
 * assigns identifiers and subscribes to the two buttons' clicks inside one CompositeDisposable.
 * Dispose tears those subscriptions down first and then releases the subviews.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.MenuBar;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Intents;
using ReactiveUI;
using Splat;
using static Amazon.CloudDrive.Helpers.DisposableExtensions;
using static Amazon.CloudDrive.Helpers.UiControlObservablesExtensions;
using Foundation;
using NullGuard;

namespace Amazon.CloudDrive.UI.StatusPopup.Views
{
    [NullGuard(ValidationFlags.AllPublic)]
    public class StatusPopupHeaderView : NSView
    {
        /// <summary>
        /// Static fields are resolved once for the type, so every header shares the same controller
        /// and images. The controller lookup can yield null, which is why the menu is assigned with
        /// a null-conditional.
        /// </summary>
        private static readonly IMenuBarController MenuBarController = Locator.Current.GetService<MenuBarController>();
        private static readonly NSImage PhotosIcon = Images.Assets[ImageType.AmazonPhotosLogo];
        private static readonly NSImage HomeIcon = Images.Assets[ImageType.NavMenuItemHome];
        private static readonly NSImage AvatarPlaceHolderIcon = Images.Assets[ImageType.AvatarPlaceholder];
        private readonly IAppStatus _appStatus;
        private readonly IAccountInfo _accountInfo;

        /// <summary>
        /// Owns both click subscriptions; disposing it stops both handlers.
        /// </summary>
        private CompositeDisposable _scope;

        private NSImageView _photosIconView;
        private NSStackView _quickAccessStackView;
        private DriveButton _backupTabAccessButton;
        private DriveButton _avatarMenuAccessButton;

        public StatusPopupHeaderView(IAppStatus appStatus, IAccountInfo accountInfo)
        {
            _appStatus = appStatus ?? throw new ArgumentNullException(nameof(appStatus));
            _accountInfo = accountInfo ?? throw new ArgumentNullException(nameof(accountInfo));

            Initialize();
        }

        private void Initialize()
        {
            // Turning off autoresizing-mask translation lets the parent position this view purely
            // with constraints.
            this.TranslatesAutoresizingMaskIntoConstraints = false;

            // Forces the light Aqua appearance whatever the system setting, so the colors here do
            // not follow dark mode.
            Appearance = NSAppearance.GetAppearance(NSAppearance.NameAqua);
            this.SetBackgroundColor(Theme.Colors.Secondary5.GetNSColor());

            AddSubViews();
            SetIdentifiers();
            WireEvents();
        }

        private void AddSubViews()
        {
            _photosIconView = new NSImageView
            {
                Image = PhotosIcon,
                ImageAlignment = NSImageAlignment.Center,
                ImageScaling = NSImageScale.ProportionallyUpOrDown,
                ImageFrameStyle = NSImageFrameStyle.None,
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            _quickAccessStackView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Spacing = 0
            };

            _backupTabAccessButton = DriveButton.ImageButton(HomeIcon, new CGSize(20F, 20F));
            _backupTabAccessButton.ToolTip = Strings.clouddrive_desktop_navigationMenu_backup;
            _backupTabAccessButton.HoverBackgroundColor = UIExtensions.ButtonBackgroundHoverColor;
            _backupTabAccessButton.VerticalPadding = 15;
            _backupTabAccessButton.HorizontalPadding = 10;

            // A null or empty avatar path uses the placeholder directly. If loading the image at a
            // non-empty path throws, the error is logged with that path and the placeholder is
            // used instead, so construction goes on.
            try
            {
                _avatarMenuAccessButton = DriveButton.ImageButton(string.IsNullOrEmpty(_accountInfo.AvatarPath) ? AvatarPlaceHolderIcon : new NSImage(_accountInfo.AvatarPath), new CGSize(30F, 30F));
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, $"Failed to load avatar at '{_accountInfo.AvatarPath}' in StatusPopupHeaderView");
                _avatarMenuAccessButton = DriveButton.ImageButton(AvatarPlaceHolderIcon, new CGSize(30F, 30F));
            }
            _avatarMenuAccessButton.ToolTip = Strings.clouddrive_desktop_preferences_account_title;
            _avatarMenuAccessButton.HoverBackgroundColor = UIExtensions.ButtonBackgroundHoverColor;
            _avatarMenuAccessButton.VerticalPadding = 15;
            _avatarMenuAccessButton.HorizontalPadding = 10;
            _avatarMenuAccessButton.RoundImage = true;
            _avatarMenuAccessButton.Menu = MenuBarController?.AppMenu;

            // Leading gravity packs the two buttons from the stack's leading side in this order,
            // with the backup button first.
            _quickAccessStackView.SetViews(new NSView[] { _backupTabAccessButton, _avatarMenuAccessButton }, NSStackViewGravity.Leading);

            AddSubview(_photosIconView);
            AddSubview(_quickAccessStackView);

            // The logo is fixed at 120 by 30 points and placed 20 points in from the leading edge.
            // The stack sits 10 points in from the trailing edge, hence the constant -10, and both
            // are centered vertically in this view.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_photosIconView, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f, 120f),
                NSLayoutConstraint.Create(_photosIconView, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f, 30f),
                NSLayoutConstraint.Create(_photosIconView, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1f, 0f),
                NSLayoutConstraint.Create(_photosIconView, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1f, 20f),
                NSLayoutConstraint.Create(_quickAccessStackView, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1f, -10f),
                NSLayoutConstraint.Create(_quickAccessStackView, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1f, 0f)
            });
        }

        private void SetIdentifiers()
        {
            // Only these three views get identifiers; the backup button is left without one.
            _photosIconView.Identifier = "StatusPopup_HeaderView_PhotosIconView";
            _quickAccessStackView.Identifier = "StatusPopup_HeaderView_QuickAccessStackView";
            _avatarMenuAccessButton.Identifier = "StatusPopup_HeaderView_AvatarMenuAccessButton";
        }

        private void WireEvents()
        {
            _scope = new CompositeDisposable();

            // Clicks are observed on the ReactiveUI main-thread scheduler and publish an intent to
            // open the drive window on its Backup screen, marked as launched from the status popup
            // and showing all transfer items.
            _backupTabAccessButton.AsObservable()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    App.EventService.Publish(new ShowDriveWindowIntent(DriveWindow.Screen.Backup, DriveWindow.DriveWindowLaunchSource.FromStatusPopup, TransferItemFilter.All));
                })
                .WithScope(_scope);

            _avatarMenuAccessButton.AsObservable()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // No menu pops up when the menu bar controller was not resolved and the button
                    // has no menu.
                    if (_avatarMenuAccessButton.Menu == null)
                        return;
                    // The menu is placed so its right edge lines up with the button's right edge.
                    // x is the button width minus the menu width, so a 50-point button and a
                    // 200-point menu give x = -150. y is the button's bounds height.
                    _avatarMenuAccessButton.Menu.PopUpMenu(null, new CGPoint(_avatarMenuAccessButton.Bounds.Width - _avatarMenuAccessButton.Menu.Size.Width, _avatarMenuAccessButton.Bounds.Height), _avatarMenuAccessButton);
                })
                .WithScope(_scope);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The subscription scope is disposed first, so no click handler can run against
                // views that are being released. The stack's subviews are removed before the stack
                // itself is disposed.
                _scope?.Dispose();
                _photosIconView?.Dispose();
                _avatarMenuAccessButton?.Dispose();
                _quickAccessStackView?.RemoveAllSubviews();
                _quickAccessStackView?.Dispose();
            }

            // Fields are cleared on both the disposing and finalizer paths, so a later Dispose
            // call sees nulls and skips the releases.
            _scope = null;
            _photosIconView = null;
            _avatarMenuAccessButton = null;
            _quickAccessStackView = null;

            base.Dispose(disposing);
        }
    }
}
