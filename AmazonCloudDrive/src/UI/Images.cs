/*
 * Builds one shared lookup from image kinds to AppKit images, loaded by asset name when the static
 * class is first used. Callers read the map through Assets instead of loading images by name
 * themselves. Some keys map to the same asset name, so a sized kind and its unsized alias resolve
 * to the same image. A few entries pass two names through StringTokenFromTheme, and the name that
 * helper returns is the one loaded.
 */
using System.Collections.Generic;
using AppKit;
using static Amazon.CloudDrive.Helpers.UIExtensions;
namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// Each entry is resolved only once, in the static initializer. Code that needs a different
    /// image for an existing kind must change the entry here, because nothing reloads the map
    /// afterwards.
    /// </summary>
    public static class Images
    {
        /// <summary>
        /// The collection initializer calls Add for each pair, so listing an ImageType twice throws
        /// ArgumentException while the type initializes, and every later access to Images fails.
        /// NSImage.ImageNamed returns null when no asset has the given name, and that null is
        /// stored as the value, so a misspelled name shows up as a null image and not as an
        /// exception. Looking up a kind with no entry through the indexer throws
        /// KeyNotFoundException, so new ImageType values need an entry here before callers read
        /// them. StringTokenFromTheme runs once per entry at initialization, so a theme-dependent
        /// choice is not repeated later.
        /// </summary>
        public static readonly Dictionary<ImageType, NSImage> _imageAssets = new Dictionary<ImageType, NSImage>
        {
            {ImageType.FtueRemoveIconDefault, NSImage.ImageNamed("ic_common_remove_default")},
            {ImageType.FtueRemoveIconHover, NSImage.ImageNamed("ic_common_remove_hover")},
            {ImageType.FtueMoviesFolder, NSImage.ImageNamed("ic_folder_macos_movies")},
            {ImageType.FtuePicturesFolder, NSImage.ImageNamed("ic_folder_macos_pictures")},
            {ImageType.FtueRegularFolder, NSImage.ImageNamed("ic_folder_macos_regular")},
            {ImageType.FtueAddFoldersIcon, NSImage.ImageNamed("icon_common_add_filled-teal")},
            {ImageType.AmazonPhotosLogo, NSImage.ImageNamed(StringTokenFromTheme("logo", "logo-white"))},
            {ImageType.FTUEWelcome, NSImage.ImageNamed("ftue-welcome-illo")},
            {ImageType.FTUEBulkDownload, NSImage.ImageNamed("ftue-bulkdownload")},
            {ImageType.CloudError, NSImage.ImageNamed("cloud-error-icon")},
            {ImageType.Photos, NSImage.ImageNamed("photos")},
            {ImageType.BackupHeaderNoBackups, NSImage.ImageNamed("backup-header-nobackups")},
            {ImageType.BackupBlue32, NSImage.ImageNamed("backup-icon-blue32")},
            {ImageType.CompleteGreen32, NSImage.ImageNamed("backup-icon-blue32")},
            {ImageType.Error32, NSImage.ImageNamed("error-icon32")},
            {ImageType.ConfiguringBlue, NSImage.ImageNamed("sync-icon-blue32")},
            {ImageType.Error18, NSImage.ImageNamed("error-icon18")},
            {ImageType.Error, NSImage.ImageNamed("error-icon18")},
            {ImageType.CompleteGreen24, NSImage.ImageNamed("complete-icon-green24")},
            {ImageType.CompleteGreen, NSImage.ImageNamed("complete-icon-green24")},
            {ImageType.BackupBlue24, NSImage.ImageNamed("backup-icon-blue24")},
            {ImageType.BackupBlue, NSImage.ImageNamed("backup-icon-blue24")},
            {ImageType.BackupGray18, NSImage.ImageNamed("backup-icon-gray18")},
            {ImageType.BackupWhite24, NSImage.ImageNamed("backup-icon-white24")},
            {ImageType.PauseGray24, NSImage.ImageNamed("pause-icon-gray24")},
            {ImageType.PauseGray, NSImage.ImageNamed("pause-icon-gray24")},
            {ImageType.ResumeGray24, NSImage.ImageNamed("resume-icon-gray24")},
            {ImageType.OverflowGray18, NSImage.ImageNamed("overflow-icon-gray18")},
            {ImageType.ThreeHorizontalDotsGray, NSImage.ImageNamed("three-horizontal-dots-gray")},
            {ImageType.ViewOnWeb16, NSImage.ImageNamed("backup-viewonweb16")},
            {ImageType.DrillDown, NSImage.ImageNamed("drill-down-icon")},
            {ImageType.FlatList, NSImage.ImageNamed("flat-list-icon")},
            {ImageType.RightCaret, NSImage.ImageNamed("right-caret-icon-grey")},
            {ImageType.FolderDarkGray24, NSImage.ImageNamed(StringTokenFromTheme("folder-light", "folder-dark"))},
            {ImageType.ImageDarkGray22, NSImage.ImageNamed("image-file-icon22")},
            {ImageType.Excel18, NSImage.ImageNamed("excel-file-icon18")},
            {ImageType.Exe18, NSImage.ImageNamed("exe-file-icon18")},
            {ImageType.FileDarkGray18, NSImage.ImageNamed("generic-file-icon18")},
            {ImageType.Html18, NSImage.ImageNamed("html-file-icon18")},
            {ImageType.Music18, NSImage.ImageNamed("music-file-icon18")},
            {ImageType.Pdf18, NSImage.ImageNamed("pdf-file-icon18")},
            {ImageType.Powerpoint18, NSImage.ImageNamed("powerpoint-file-icon18")},
            {ImageType.Text18, NSImage.ImageNamed("txt-file-icon18")},
            {ImageType.VideoDarkGray18, NSImage.ImageNamed("video-file-icon18")},
            {ImageType.Word18, NSImage.ImageNamed("word-file-icon18")},
            {ImageType.Zip18, NSImage.ImageNamed("zip-file-icon18")},
            {ImageType.GenericAlbumGray18, NSImage.ImageNamed("album-icon-gray18")},
            {ImageType.ErrorCircleFilled, NSImage.ImageNamed("error-circle-filled")},
            {ImageType.StatusError, NSImage.ImageNamed("error-circle-filled.png")},
            {ImageType.StatusSuccess, NSImage.ImageNamed("icon-statusWindow-success22.png")},
            {ImageType.HelpWhite, NSImage.ImageNamed("help-icon-white")},
            {ImageType.HelpBlack, NSImage.ImageNamed("help-icon-black")},
            {ImageType.NavMenuItemHome, NSImage.ImageNamed(StringTokenFromTheme("navmenu-home", "navmenu-home-white"))},
            {ImageType.NavMenuItemBackup, NSImage.ImageNamed(StringTokenFromTheme("navmenu-backup", "navmenu-backup-white"))},
            {ImageType.NavMenuItemDownload, NSImage.ImageNamed(StringTokenFromTheme("navmenu-download", "navmenu-download-white"))},
            {ImageType.NavMenuItemSync, NSImage.ImageNamed(StringTokenFromTheme("navmenu-sync", "navmenu-sync-white"))},
            {ImageType.NavMenuitemSmartScan, NSImage.ImageNamed("navmenu-smartscan")},
            {ImageType.NavMenuItemSettings, NSImage.ImageNamed(StringTokenFromTheme("navmenu-settings", "navmenu-settings-white"))},
            {ImageType.NavMenuItemCollapse, NSImage.ImageNamed(StringTokenFromTheme("navmenu-collapse", "navmenu-collapse-white"))},
            {ImageType.NavMenuItemExpand, NSImage.ImageNamed(StringTokenFromTheme("navmenu-expand", "navmenu-expand-white"))},
            {ImageType.CheckmarkActive, NSImage.ImageNamed(StringTokenFromTheme("checkmark-active-light", "checkmark-active-dark"))},
            {ImageType.CheckmarkUnchecked, NSImage.ImageNamed(StringTokenFromTheme("checkmark-unchecked-light", "checkmark-unchecked-dark"))},
            {ImageType.CirclePlusTeal, NSImage.ImageNamed("circle-plus-teal")},
            {ImageType.HeaderPause, NSImage.ImageNamed(StringTokenFromTheme("pause-icon-black", "pause-icon-white"))},
            {ImageType.HeaderResume, NSImage.ImageNamed("resume-icon-white24")},
            {ImageType.DragDropChooseFolder, NSImage.ImageNamed("drag-drop-choose")},
            {ImageType.DragDropChooseFolderActive, NSImage.ImageNamed("drag-drop-choose-active")},
            {ImageType.DragDropDefault, NSImage.ImageNamed("drag-drop-default")},
            {ImageType.DragDropDefaultActive, NSImage.ImageNamed("drag-drop-default-active")},
            {ImageType.DownloadBlue24, NSImage.ImageNamed("download-icon-blue24")},
            {ImageType.DownloadBlue, NSImage.ImageNamed("download-icon-blue24")},
            {ImageType.DownloadDark, NSImage.ImageNamed("download-icon-dark")},
            {ImageType.SyncBlue24, NSImage.ImageNamed("sync-icon-blue24")},
            {ImageType.SyncBlue, NSImage.ImageNamed("sync-icon-blue24")},
            {ImageType.PauseGray16, NSImage.ImageNamed("pause-icon-gray16")},
            {ImageType.ResumeGray16, NSImage.ImageNamed("resume-icon-gray15")},
            {ImageType.DownCaret, NSImage.ImageNamed("dropdown-default-icon18")},
            {ImageType.AvatarPlaceholder, NSImage.ImageNamed("avatar-placeholder34")},
            {ImageType.WarningIconOrange, NSImage.ImageNamed("warning-icon-orange")},
            {ImageType.WarningIconBlack, NSImage.ImageNamed("warning-icon-black")},
            {ImageType.CloseCircleIcon, NSImage.ImageNamed("cancelled-icon-dark32")},
            {ImageType.UpsellIllustration, NSImage.ImageNamed("upsell-illustration.png")},
            {ImageType.UpsellModalNotification, NSImage.ImageNamed("over-near-quota-modal")},
            {ImageType.UploadingCloud, NSImage.ImageNamed("ic_common_cloud-syncing")},
            {ImageType.MediaPlayInline, NSImage.ImageNamed("ic_media_play-inline")},
            {ImageType.MediaPauseInline, NSImage.ImageNamed("ic_media_pause-inline")},
            {ImageType.PhotosLogoSvg, NSImage.ImageNamed("Amazon-Photos-Logo")},
            {ImageType.CloudUpload, NSImage.ImageNamed("cloud-upload")},
            {ImageType.CloudDownload, NSImage.ImageNamed("cloud-download")},
            {ImageType.Website, NSImage.ImageNamed("website")},
            {ImageType.DragDrop, NSImage.ImageNamed("drag-drop")},
            {ImageType.AddInline, NSImage.ImageNamed("add-inline")},
            {ImageType.CloudBackedUp, NSImage.ImageNamed("cloud_backed_up")},
            {ImageType.PauseInline, NSImage.ImageNamed("pause_inline")},
            {ImageType.PlayInline, NSImage.ImageNamed("play_inline")},
            {ImageType.RefreshInline, NSImage.ImageNamed("refresh_inline")},
            {ImageType.OpenFolderMacAutoUpdate, NSImage.ImageNamed("open_folder_mac_autoupdate")},
            {ImageType.ClosedFolderMacAutoUpdate, NSImage.ImageNamed("closed_folder_mac_autoupdate")},
            {ImageType.ErrorExclamationMark, NSImage.ImageNamed("error")},
            {ImageType.Overflow, NSImage.ImageNamed("overflow")},
            {ImageType.Filter, NSImage.ImageNamed("filter")},
            {ImageType.SortBy, NSImage.ImageNamed("sort-by-size")},
            {ImageType.ClosedFolderMac, NSImage.ImageNamed("closed-folder-mac")},
            {ImageType.OpenFolderMac, NSImage.ImageNamed("open-folder-mac")},
            {ImageType.Repeat, NSImage.ImageNamed("repeat")},
            {ImageType.Question, NSImage.ImageNamed("question")},
        };

        /// <summary>
        /// Get the dictionary containing <see cref="ImageType"/> to <see cref="NSImage"/> images
        /// </summary>
        public static IReadOnlyDictionary<ImageType, NSImage> Assets { get; private set; } = _imageAssets;
    }
}
