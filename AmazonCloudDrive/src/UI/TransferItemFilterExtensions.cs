using System;
using System.Linq;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// Localized names of the transfer list filters, shown in the filter menus, and the message shown
    /// when a filtered list is empty. The menus read the filter back from its localized title.
    /// </summary>
    public static class TransferItemFilterExtensions
    {
        // The filter names are the same for every list; the parameter keeps the callers' form.
        public static string EnumToLocalizedName(this TransferItemFilter filter, ViewModelAssociatedWith viewModel = ViewModelAssociatedWith.Sync) => filter switch
        {
            TransferItemFilter.All => Strings.clouddrive_desktop_statuswindow_statusall,
            TransferItemFilter.Waiting => Strings.clouddrive_desktop_statuswindow_statuswaiting,
            TransferItemFilter.Processing => Strings.clouddrive_desktop_statuswindow_statusprocessing,
            TransferItemFilter.Completed => Strings.clouddrive_desktop_statuswindow_statuscompleted,
            TransferItemFilter.Canceled => Strings.clouddrive_desktop_statuswindow_statuscanceled,
            TransferItemFilter.Failed => Strings.clouddrive_desktop_statuswindow_statusfailed,
            TransferItemFilter.Syncing => Strings.clouddrive_desktop_statuswindow_statussyncing,
            _ => Strings.clouddrive_desktop_statuswindow_statusskipped
        };

        /// <summary>
        /// The filter whose localized name is the given title; All when none matches.
        /// </summary>
        public static TransferItemFilter LocalizedNameToEnum(this string name) =>
            Enum.GetValues(typeof(TransferItemFilter)).Cast<TransferItemFilter>().FirstOrDefault(f => f.EnumToLocalizedName() == name);

        /// <summary>
        /// The empty-list message for the filter, worded for downloads, sync or uploads (backup).
        /// Filters without a message of their own get the default one.
        /// </summary>
        public static string EnumToLocalizeEmptyDisplayItemName(this TransferItemFilter filter, ViewModelAssociatedWith viewModel) => (viewModel, filter) switch
        {
            (ViewModelAssociatedWith.Downloader, TransferItemFilter.All) => Strings.clouddrive_desktop_displayitememptymessage_download_all,
            (ViewModelAssociatedWith.Downloader, TransferItemFilter.Canceled) => Strings.clouddrive_desktop_displayitememptymessage_download_cancelled,
            (ViewModelAssociatedWith.Downloader, TransferItemFilter.Completed) => Strings.clouddrive_desktop_displayitememptymessage_download_completed,
            (ViewModelAssociatedWith.Downloader, TransferItemFilter.Failed) => Strings.clouddrive_desktop_displayitememptymessage_download_failed,
            (ViewModelAssociatedWith.Downloader, TransferItemFilter.Processing) => Strings.clouddrive_desktop_displayitememptymessage_download_processing,
            (ViewModelAssociatedWith.Downloader, TransferItemFilter.Waiting) => Strings.clouddrive_desktop_displayitememptymessage_download_waiting,
            (ViewModelAssociatedWith.Sync, TransferItemFilter.All) => Strings.clouddrive_desktop_displayitememptymessage_sync_all,
            (ViewModelAssociatedWith.Sync, TransferItemFilter.Canceled) => Strings.clouddrive_desktop_displayitememptymessage_sync_cancelled,
            (ViewModelAssociatedWith.Sync, TransferItemFilter.Completed) => Strings.clouddrive_desktop_displayitememptymessage_sync_completed,
            (ViewModelAssociatedWith.Sync, TransferItemFilter.Failed) => Strings.clouddrive_desktop_displayitememptymessage_sync_failed,
            (ViewModelAssociatedWith.Sync, TransferItemFilter.Processing or TransferItemFilter.Syncing) => Strings.clouddrive_desktop_displayitememptymessage_sync_processing,
            (ViewModelAssociatedWith.Sync, TransferItemFilter.Waiting) => Strings.clouddrive_desktop_displayitememptymessage_sync_waiting,
            (ViewModelAssociatedWith.Backup, TransferItemFilter.All) => Strings.clouddrive_desktop_displayitememptymessage_upload_all,
            (ViewModelAssociatedWith.Backup, TransferItemFilter.Canceled) => Strings.clouddrive_desktop_displayitememptymessage_upload_cancelled,
            (ViewModelAssociatedWith.Backup, TransferItemFilter.Completed) => Strings.clouddrive_desktop_displayitememptymessage_upload_completed,
            (ViewModelAssociatedWith.Backup, TransferItemFilter.Failed) => Strings.clouddrive_desktop_displayitememptymessage_upload_failed,
            (ViewModelAssociatedWith.Backup, TransferItemFilter.Processing) => Strings.clouddrive_desktop_displayitememptymessage_upload_processing,
            (ViewModelAssociatedWith.Backup, TransferItemFilter.Skipped) => Strings.clouddrive_desktop_displayitememptymessage_upload_skipped,
            (ViewModelAssociatedWith.Backup, TransferItemFilter.Waiting) => Strings.clouddrive_desktop_displayitememptymessage_upload_waiting,
            _ => Strings.clouddrive_desktop_displayitememptymessage_default
        };
    }
}
