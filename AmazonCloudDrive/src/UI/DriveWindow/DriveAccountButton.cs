using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.MenuBar;
using Amazon.CloudDrive.UI.Controls;
using AppKit;
using CoreGraphics;
using JetBrains.Annotations;
using Splat;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    /// <summary>
    /// The account button at the right of the drive window's header: the account's avatar (or the
    /// placeholder) and name. A click pops up the app menu, the one of the avatar in the status
    /// popup.
    /// </summary>
    public class DriveAccountButton : DriveButton
    {
        private static readonly CGSize AvatarSize = new CGSize(30f, 30f);

        public DriveAccountButton([NotNull] DriveWindowViewModel driveWindowViewModel)
        {
            if (driveWindowViewModel == null)
            {
                throw new ArgumentNullException(nameof(driveWindowViewModel));
            }

            var accountInfo = driveWindowViewModel.AccountInfo;
            Image = LoadAvatar(accountInfo?.AvatarPath);
            Title = accountInfo?.AccountName ?? string.Empty;
            FontSize = 14;
            ImagePadding = 8;
            RoundImage = true;
            HorizontalPadding = 8;
            HoverBackgroundColor = UIExtensions.ButtonBackgroundHoverColor;
            ActiveBackgroundColor = UIExtensions.ButtonBackgroundActiveColor;
            ToolTip = Strings.clouddrive_desktop_preferences_account_title;
            Identifier = "DriveWindow_Account_Button";
            Activated += OnActivated;
        }

        /// <summary>An unreadable avatar file falls back to the placeholder.</summary>
        private static NSImage LoadAvatar([CanBeNull] string avatarPath)
        {
            try
            {
                if (!string.IsNullOrEmpty(avatarPath))
                {
                    return new NSImage(avatarPath);
                }
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, $"Failed to load avatar at '{avatarPath}' in DriveAccountButton");
            }

            return Images.Assets[ImageType.AvatarPlaceholder];
        }

        private void OnActivated(object sender, EventArgs e)
        {
            var menu = Locator.Current.GetService<MenuBarController>()?.AppMenu;
            menu?.PopUpMenu(null, new CGPoint(0, Frame.Height), this);
        }

        protected override void Dispose(bool disposing)
        {
            Activated -= OnActivated;
            base.Dispose(disposing);
        }
    }
}
