/*
 * A single-label cell whose UpdateRemainingTime fits a PropertyChanged handler for a TransferItem:
 * it validates its arguments, then posts the item's remaining seconds, formatted by
 * ToRemainingShortString, to the main thread as the label text, where an empty result shows "--".
 */
using System;
using System.ComponentModel;

using AppKit;
using Foundation;

using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public class TransferItemTimeCell : TextLabelCell
    {
        #region Callbacks

        /// <summary>
        /// Any property change refreshes the text. Throws for null arguments or a sender that is
        /// not a TransferItem.
        /// </summary>
        public void UpdateRemainingTime(object sender, PropertyChangedEventArgs e)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender), "[NullGuard] sender is null.");
            }
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e), "[NullGuard] e is null.");
            }
            if (!(sender is TransferItem item))
            {
                throw new ArgumentException("sender object is not of type TransferItem");
            }

            this.BeginInvokeOnMainThread(() => StringValue = DateTimeExtensions.ToRemainingShortString(item.RemainingTimeInSeconds));
        }

        #endregion
    }
}
