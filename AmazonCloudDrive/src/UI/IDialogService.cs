/*
 * Shows native dialogs: pickers for files, folders, or both, which return read-only path
 * collections; warnings and prompts returning a bool or DialogResult; a modal with a suppression
 * checkbox and optional callbacks; and crash and trace-failure reports. SetOwner takes a window
 * handle as an IntPtr.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    public interface IDialogService
    {
        void SetOwner(IntPtr hwnd);
        IReadOnlyCollection<string> ShowFileSelectionDialog(string title, bool multiselect = true);
        /// <summary>
        /// restrictedFolders and its error message both default to null, and multiselect defaults
        /// to true, as in the other pickers.
        /// </summary>
        IReadOnlyCollection<string> ShowFolderSelectionDialog(string title, string initialPath = null, IReadOnlyCollection<string> restrictedFolders = null, string restrictedFoldersErrorMessage = null, bool multiselect = true);
        IReadOnlyCollection<string> ShowFileAndFolderSelectionDialog(string title, bool multiselect = true);
        Task<bool> ShowWarning(string warningText, string extraInformation);
        /// <summary>
        /// closeable and onlyShowPositiveButton both default to false. The DialogResult returned
        /// can also be FailedToOpen, at -1.
        /// </summary>
        Task<DialogResult> ShowModalDialog(string warningText, string extraInformation, string positiveButtonTitle = null, string negativeButtonTitle = null, bool closeable = false, bool onlyShowPositiveButton = false);
        /// <summary>
        /// The icon defaults to Information rather than DialogIcon's zero value, None.
        /// </summary>
        Task<DialogResult> ShowModalPrompt(string warningText, string extraInformation, string positiveButtonTitle = null, bool closeable = false, DialogIcon icon = DialogIcon.Information);
        Task ShowModalDialogWithSuppressionCheckbox(string warningText, string extraInformation, Action suppressionCheckboxAction = null, Action positiveButtonClicked = null, Action negativeButtonClicked = null, string positiveButtonTitle = null, string negativeButtonTitle = null);
        /// <summary>
        /// Only contentType is annotated CanBeNull.
        /// </summary>
        Task ShowCrash(string crashDescriptor, string crashType, string crashArtifact, [CanBeNull]string contentType);
        Task ShowTraceFail(string message, string detailMessage, string stackTrace);
    }
}
