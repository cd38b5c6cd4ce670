/*
 * Builds the drive window's header bar: a logo, three full-height tab buttons for upload, download
 * and sync, an open-photos-on-web button, a divider and the account button, all placed with Auto
 * Layout constraints. A click on a tab button does two things. Its Activated handler restyles the
 * three buttons so only the clicked one looks active, and its observable pushes the matching
 * Screen into OnMenuButtonClick for subscribers. The photos button sits outside that group and
 * only forwards its clicks to OnOpenPhotosOnWebButtonClick. Initialize builds every subview, and
 * the constructor runs it before anything else touches them.
 */
using System;
using System.Reactive;
using System.Runtime.InteropServices;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Utilities;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using ReactiveUI;
using Screen = Amazon.CloudDrive.UI.DriveWindow.Screen;
using System.Reactive.Subjects;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    public class HeaderView : NSView
    {
        /// <summary>
        /// Only passed on to the account button; the header never reads it itself.
        /// </summary>
        private readonly DriveWindowViewModel _driveWindowViewModel;

        private NSImageView _photosLogo;
        private DriveButton _uploadButton;
        private DriveButton _downloadButton;
        private DriveButton _syncButton;
        private DriveAccountButton _driveAccountButton;
        private DriveButton _openPhotosOnWebButton;
        private NSBox _dividerHeader;
        /// <summary>
        /// Created in Initialize, so OnOpenPhotosOnWebButtonClick is non-null once the constructor
        /// returns.
        /// </summary>
        private Subject<Unit> _onOpenPhotosOnWebButtonClick;
        private readonly Subject<Screen> _onMenuButtonClick;

        /// <summary>
        /// Background of the active tab button, used for its normal, pressed and hover states
        /// alike.
        /// </summary>
        private readonly NSColor _buttonActiveColor =
            UIExtensions.GetNSColor(Theme.Colors.Accent3, 18);
        private readonly NSColor _buttonBarActiveColor = UIExtensions.GetNSColor(Theme.Colors.Accent3);
        private readonly NSColor _buttonTextActiveColor = UIExtensions.GetNSColor(Theme.Colors.Primary);
        private readonly NSColor _buttonTextInactiveColor = UIExtensions.GetNSColor(Theme.Colors.Secondary1);

        /// <summary>
        /// The horizontal offsets add up from left to right. The upload button starts 16 + 60 + 40
        /// = 116 points from the left edge, download starts at 116 + 144 + 2 = 262, and sync at
        /// 408, so the tab group ends at 552.
        /// </summary>
        private const float LogoWidth = 60;
        private const float LogoHeight = 32;
        private const float LeftMargin = 16;
        private const float RightMargin = 16;
        private const float ButtonWidth = 144;
        private const float LogoToButtonsSpace = 40;
        private const float ButtonToButtonsSpace = 2;
        private const float DividerToAccountButtonSpace = 16;
        private const float PhotosOnWebButtonToDividerSpace = 26;
        private const float DividerWidth = 1;
        private const float DividerHeight = 16;
        private const float ButtonFontSize = 15.0f;
        private const float ButtonBarHeight = 4;

        public HeaderView([AssertNotNull]DriveWindowViewModel driveWindowViewModel)
        {
            _driveWindowViewModel = driveWindowViewModel;

            TranslatesAutoresizingMaskIntoConstraints = false;
            WantsLayer = true;
            // A Z position of 100 draws this layer above sibling layers that have a lower Z
            // position.
            Layer.ZPosition = 100;
            _onMenuButtonClick = new Subject<Screen>();

            // Must run before OnButtonActivated, which dereferences the tab button fields that
            // Initialize assigns.
            Initialize();

            // Styles the upload button as active at startup by calling the handler directly. This
            // bypasses the button's observable, so nothing is pushed to OnMenuButtonClick.
            OnButtonActivated(_uploadButton, EventArgs.Empty);
        }

        /// <summary>
        /// A hidden view keeps its Auto Layout constraints, so the sync button's slot stays
        /// reserved and no other button moves.
        /// </summary>
        public void SetSyncButtonHidden(bool hide)
        {
            _syncButton.Hidden = hide;
        }

        public IObservable<Screen> OnMenuButtonClick { get { return _onMenuButtonClick; } }

        public IObservable<Unit> OnOpenPhotosOnWebButtonClick { get { return _onOpenPhotosOnWebButtonClick; } }

        private void Initialize()
        {
            _photosLogo = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_photosLogo",
                Image = Images.Assets[ImageType.PhotosLogoSvg],
                ImageAlignment = NSImageAlignment.Left,
                ImageFrameStyle = NSImageFrameStyle.None,
                ImageScaling = NSImageScale.ProportionallyUpOrDown
            };

            _uploadButton = CreateButton(
                ImageType.CloudUpload,
                Strings.clouddrive_desktop_clouddrivepicker_uploadbutton,
                "MainView_Header_Upload_Button",
                OnButtonActivated);

            // Upload maps to Screen.Backup, and the download button below maps to Screen.Restore.
            _uploadButton.AsObservable().Subscribe(_ =>
            {
                App.AddHealthMetric(HealthMetrics.CXSimplification.ClickHeaderUploadButton);
                _onMenuButtonClick.OnNext(Screen.Backup);
            });

            _downloadButton = CreateButton(
                ImageType.CloudDownload,
                Strings.clouddrive_desktop_contextmenu_opendownloadstab,
                "MainView_Header_Download_Button",
                OnButtonActivated);

            _downloadButton.AsObservable().Subscribe(_ =>
            {
                App.AddHealthMetric(HealthMetrics.CXSimplification.ClickHeaderDownloadButton);
                _onMenuButtonClick.OnNext(Screen.Restore);
            });

            _syncButton = CreateButton(
                ImageType.NavMenuItemSync,
                Strings.clouddrive_desktop_contextmenu_opensynctab,
                "MainView_Header_Sync_Button",
                OnButtonActivated);
            _syncButton.AsObservable().Subscribe(_ => _onMenuButtonClick.OnNext(Screen.Sync));

            // No event handler is passed, so this button never takes part in the active/inactive
            // tab styling. Its own settings keep the text in the active color at rest and on
            // hover, and set ActiveTextColor and ImageActiveOpacity to the inactive values.
            _openPhotosOnWebButton = CreateButton(
                ImageType.Website,
                Strings.clouddrive_desktop_menu_open_photos_on_web_button,
                "MainView_Header_Open_Photos_On_Web_Button");
            _openPhotosOnWebButton.NormalTextColor = _buttonTextActiveColor;
            _openPhotosOnWebButton.HoverTextColor = _buttonTextActiveColor;
            _openPhotosOnWebButton.ActiveTextColor = _buttonTextInactiveColor;
            _openPhotosOnWebButton.ImageOpacityOnHover = 1;
            _openPhotosOnWebButton.ImageOpacity = 1;
            _openPhotosOnWebButton.ImageActiveOpacity = 0.7f;

            _onOpenPhotosOnWebButtonClick = new Subject<Unit>();
            _openPhotosOnWebButton.AsObservable().Subscribe(_ =>
            {
                App.AddHealthMetric(HealthMetrics.CXSimplification.ClickHeaderOpenPhotosOnWebButton);
                // Forwards the click payload unchanged after recording the health metric.
                _onOpenPhotosOnWebButtonClick.OnNext(_);
            });

            _dividerHeader = new NSBox
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_dividerHeader",
                BoxType = NSBoxType.Custom,
                TitlePosition = NSTitlePosition.NoTitle,
                BorderType = NSBorderType.NoBorder,
                FillColor = UIExtensions.GetNSColor(Theme.Colors.Secondary4)
            };

            _driveAccountButton = new DriveAccountButton(_driveWindowViewModel);

            AddSubview(_photosLogo);
            AddSubview(_uploadButton);
            AddSubview(_downloadButton);
            AddSubview(_syncButton);
            AddSubview(_driveAccountButton);
            AddSubview(_dividerHeader);
            AddSubview(_openPhotosOnWebButton);

            // The tab buttons are pinned to the header's top and bottom, so they span its full
            // height. The account button, divider and photos button are chained leftwards from the
            // right margin and are only centered vertically.
            AddConstraints(
                _photosLogo.SameLeftAs(this).Plus(LeftMargin),
                _photosLogo.CenteredVertically(this),
                _photosLogo.WithWidth(LogoWidth),
                _photosLogo.WithHeight(LogoHeight),

                _uploadButton.ToTheRightOf(_photosLogo).Plus(LogoToButtonsSpace),
                _uploadButton.SameTopAs(this),
                _uploadButton.SameBottomAs(this),
                _uploadButton.WithWidth(ButtonWidth),

                _downloadButton.ToTheRightOf(_uploadButton).Plus(ButtonToButtonsSpace),
                _downloadButton.SameTopAs(this),
                _downloadButton.SameBottomAs(this),
                _downloadButton.WithWidth(ButtonWidth),

                _syncButton.ToTheRightOf(_downloadButton).Plus(ButtonToButtonsSpace),
                _syncButton.SameTopAs(this),
                _syncButton.SameBottomAs(this),
                _syncButton.WithWidth(ButtonWidth),

                _driveAccountButton.CenteredVertically(this),
                _driveAccountButton.SameRightAs(this).Plus(-RightMargin),

                _dividerHeader.ToTheLeftOf(_driveAccountButton).Plus(-DividerToAccountButtonSpace),
                _dividerHeader.WithWidth(DividerWidth),
                _dividerHeader.WithHeight(DividerHeight),
                _dividerHeader.CenteredVertically(this),

                _openPhotosOnWebButton.ToTheLeftOf(_dividerHeader).Plus(-PhotosOnWebButtonToDividerSpace),
                _openPhotosOnWebButton.CenteredVertically(this)
            );
        }

        /// <summary>
        /// Shared setup for the header buttons. eventHandler is attached to Activated only when one
        /// is given: the three tab buttons pass one and the photos button does not.
        /// </summary>
        private DriveButton CreateButton(ImageType imageType, string title, string identifier,
            EventHandler eventHandler = null)
        {
            var button = DriveButton.ImageTextButton(
                Images.Assets[imageType],
                title);

            button.ImagePadding = 8;
            button.BottomBarHeight = 4f;
            button.FontSize = ButtonFontSize;
            button.TextVerticalOffset = -2;

            if (eventHandler != null)
            {
                button.Activated += eventHandler;
            }

            button.SetIdentifier(identifier);

            button.CompositingOperation = NSCompositingOperation.DestinationOut;

            return button;
        }

        /// <summary>
        /// Clears every tab button first and then styles the sender as active, so exactly one
        /// button looks selected. The sender must be a DriveButton; any other sender becomes null
        /// in SetButtonActive.
        /// </summary>
        private void OnButtonActivated(object sender, EventArgs args)
        {
            SetButtonInactive(_uploadButton);
            SetButtonInactive(_downloadButton);
            SetButtonInactive(_syncButton);
            SetButtonActive(sender as DriveButton);
        }

        /// <summary>
        /// button is dereferenced without a null check. ImageActiveOpacity is not reset here, so a
        /// button that was made inactive earlier keeps 0.7 in that state.
        /// </summary>
        private void SetButtonActive([NoAssert]DriveButton button)
        {
            button.NormalBackgroundColor =
                button.ActiveBackgroundColor =
                    button.HoverBackgroundColor = _buttonActiveColor;

            button.NormalBottomBarColor = button.ActiveBottomBarColor = _buttonBarActiveColor;

            button.ActiveTextColor =
                button.HoverTextColor =
                    button.NormalTextColor = _buttonTextActiveColor;

            button.ImageOpacity = button.ImageOpacityOnHover = 1.0f;
            // Asks AppKit to redraw the button with its new colors.
            button.NeedsDisplay = true;
        }

        private void SetButtonInactive([NoAssert]DriveButton button)
        {
            button.NormalBackgroundColor =
                button.ActiveBackgroundColor =
                    button.HoverBackgroundColor = NSColor.Clear;

            button.NormalBottomBarColor = button.ActiveBottomBarColor = NSColor.Clear;

            button.ActiveTextColor =
                button.HoverTextColor =
                    button.NormalTextColor = _buttonTextInactiveColor;

            // Inactive buttons drop to 0.7 image opacity in every state, including the active one.
            button.ImageOpacity = button.ImageOpacityOnHover = button.ImageActiveOpacity = 0.7f;
            button.NeedsDisplay = true;
        }
    }
}
