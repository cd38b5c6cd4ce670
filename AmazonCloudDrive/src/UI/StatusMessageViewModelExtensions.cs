/*
 * Combines a transfer view model's status text with its errored-items text into a single line for
 * display.
 */
using System;
using Amazon.CloudDrive.Resources;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    public static class StatusMessageViewModelExtensions
    {
        [CanBeNull]
        public static string BuildCombinedStatusMessageString(
            [NotNull] this TransferMessageViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            // For example, with the flag set, status "Uploading 5" and errors "2 failed" give the
            // status, then the separator, then a space and "2 failed". When the flag is clear, the
            // status text is returned as is and may be null.
            if (viewModel.ShowErroredItemsString)
                return string.Format("{0}{1} {2}",
                    viewModel.StatusMessageString,
                    Strings.clouddrive_desktop_statuswindow_transferingmessage_separator,
                    viewModel.ErroredItemsString);
            else
                return viewModel.StatusMessageString;
        }
    }
}
