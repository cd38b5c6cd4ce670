/*
 * Wraps macOS AppKit open panels and alerts behind IDialogService. The open panels return the
 * chosen paths as an array, or null when the panel is not confirmed. The alerts turn the modal
 * response code into a bool or DialogResult and hand it back through a TaskCompletionSource.
 * Alerts run on the main thread: InvokeOnMainThread waits for the dialog to close, while
 * BeginInvokeOnMainThread posts it and returns a pending task. The crash and trace-fail alerts can
 * put a diagnostic report on the general pasteboard, and trace-fail then shuts the app down
 * through a service resolved from Splat's Locator. OpenPanelValidationDelegate limits folder
 * picking to descendants of a parent path, minus excluded folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI;
using Foundation;
using JetBrains.Annotations;
using Splat;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Provides system generated dialog screens such as OpenFileDialog and MessageDialog.
    /// Dialog screens are provided by the OS.
    /// </summary>
    public class DialogService : NSObject, IDialogService
    {
        /// <summary>
        /// AppKit's response code for the first button of an NSAlert; ShowWarning compares against
        /// it for the automatically supplied OK button.
        /// </summary>
        private const int AlertDefaultResponse = 1000;
        /// <summary>
        /// Response code of the first button added with AddButton; every two-button alert here
        /// treats it as the positive choice.
        /// </summary>
        private const int AlertFirstButtonReturn = 1000;
        /// <summary>
        /// Response code of the second added button; only ShowModalDialogWithSuppressionCheckbox
        /// tests for it explicitly.
        /// </summary>
        private const int AlertSecondButtonReturn = 1001;
        /// <summary>
        /// Page opened by the Help button of the crash and trace-fail alerts.
        /// </summary>
        private const string CloudDriveSupportUrl = "https://issues.example/secure/CreateIssue.jspa?pid=13400&issuetype=1&customfield_12311=12702";
        /// <summary>
        /// Divider line that frames the header of the crash report text copied to the pasteboard.
        /// </summary>
        private const string Separator = "---------------------------";

        ///<summary>
        /// Sets the owner Win32 of dialog. This is needed on Windows to achieve modality.
        /// </summary>
        public void SetOwner(IntPtr hwnd)
        {
        }

        /// <summary>
        /// Runs a files-only open panel modally on the calling thread and returns the selected
        /// paths, or null when the panel is not confirmed.
        /// </summary>
        public IReadOnlyCollection<string> ShowFileSelectionDialog(string title, bool multiselect = true)
        {
            NSOpenPanel op = new NSOpenPanel
            {
                AllowsMultipleSelection = multiselect,
                CanChooseDirectories = false,
                CanChooseFiles = true
            };

            var clicked = op.RunModal();
            // RunModal returns 1 (NSModalResponseOK) when the user confirms. Cancel (0) or any
            // other code falls through to null.
            if (clicked == 1)
            {
                // Each selected NSUrl is reduced to its file-system path string.
                return op.Urls.Select(url => url.Path).ToArray();
            }

            return null;
        }

        /// <summary>
        /// Folder picker that can be called from any thread: the panel is built and run on the main
        /// thread, and the caller blocks until it closes.
        /// </summary>
        public IReadOnlyCollection<string> ShowFolderSelectionDialog(string title, string parentPath = null, IReadOnlyCollection<string> restrictedFolders = null, string restrictedFoldersErrorMessage = null, bool multiselect = true)
        {
            // Carries the panel's result out of the main-thread lambda back to the calling thread.
            var tcs = new TaskCompletionSource<IReadOnlyCollection<string>>();

            // InvokeOnMainThread returns only after the lambda has finished, so the task is
            // already complete when its Result is read below.
            InvokeOnMainThread(() =>
            {
                NSOpenPanel op = new NSOpenPanel
                {
                    AllowsMultipleSelection = multiselect,
                    CanChooseDirectories = true,
                    CanChooseFiles = false,
                    CanCreateDirectories = true
                };

                if (parentPath != null)
                {
                    // Opens the panel in the parent folder so browsing starts inside the allowed
                    // tree.
                    op.Directory = parentPath;
                }

                // Validation is applied only when both a parent and a restricted list are given;
                // with either one null, any folder may be picked.
                if (parentPath != null && restrictedFolders != null)
                {
                    op.Delegate = new OpenPanelValidationDelegate(parentPath, restrictedFolders, restrictedFoldersErrorMessage);
                }

                var clicked = op.RunModal();
                if (clicked != 1)
                {
                    // A cancelled panel yields null rather than an empty array, so callers must
                    // tell "no answer" apart from "no folders".
                    tcs.SetResult(null);
                    return;
                }

                tcs.SetResult(op.Urls.Select(url => url.Path).ToArray());
            });

            // Reading Result cannot block here for long, because the synchronous main-thread call
            // above has already set it.
            return tcs.Task.Result; //We're on a main thread so we can't do async calls here.
        }

        /// <summary>
        /// Same as the file picker, except that folders are also selectable; it runs modally on the
        /// calling thread.
        /// </summary>
        public IReadOnlyCollection<string> ShowFileAndFolderSelectionDialog(string title, bool multiselect = true)
        {
            NSOpenPanel op = new NSOpenPanel
            {
                AllowsMultipleSelection = multiselect,
                CanChooseDirectories = true,
                CanChooseFiles = true
            };

            var clicked = op.RunModal();
            if (clicked == 1)
            {
                return op.Urls.Select(url => url.Path).ToArray();
            }

            return null;
        }

        /// <summary>
        /// Resolves to true when the alert's only (OK) button answers it: the first button's 1000.
        /// </summary>
        public Task<bool> ShowWarning(string message, string information)
        {
            // The task resolves only after the alert has been dismissed.
            var tcs = new TaskCompletionSource<bool>();

            // Posted from another thread, so a caller may stop waiting for the answer (the kill
            // dialog's time limit); run at once on the main thread, whose callers block on the task.
            Action<Action> onMainThread = NSThread.IsMain ? InvokeOnMainThread : BeginInvokeOnMainThread;
            onMainThread(() =>
            {
                using (var d = new NSAlert())
                {
                    d.AlertStyle = NSAlertStyle.Warning;
                    d.MessageText = message;
                    d.InformativeText = information;
                    // No buttons are added, so AppKit supplies its single default button and
                    // RunModal blocks until it is pressed.
                    var response = d.RunModal();

                    tcs.SetResult(response == AlertDefaultResponse);
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// The alert is always posted with BeginInvokeOnMainThread, so a caller already on the main
        /// thread must await the task instead of blocking on it. Otherwise the posted alert could
        /// never run.
        /// </summary>
        public Task<DialogResult> ShowModalDialog(string message, string information, string firstButtonTitle = null,
            string secondButtonTitle = null, bool closeable = false, bool onlyShowPositiveButton = false)
        {
            var tcs = new TaskCompletionSource<DialogResult>();

            // A null title falls back to the localized OK string; an empty string is used as
            // given.
            firstButtonTitle = firstButtonTitle ?? Strings.clouddrive_desktop_preferences_okButton;
            // The localized Cancel string is the default second button, used unless
            // onlyShowPositiveButton is set.
            secondButtonTitle = secondButtonTitle ?? Strings.clouddrive_desktop_cancel;

            BeginInvokeOnMainThread(() =>
            {
                using (var d = new NSAlert())
                using (var panel = d.Window)
                {
                    // A closeable alert gets a close box. Closing it aborts the modal loop, so
                    // RunModal returns neither button code and the result is negative.
                    if (closeable)
                    {
                        panel.StyleMask |= NSWindowStyle.Closable;
                        // Declared before it is assigned so that the handler can refer to its own
                        // observer token and unregister itself after the first close.
                        NSObject observer = null;
                        // Only close notifications from this alert's window reach the handler, so
                        // closing other windows does not end this dialog.
                        observer = NSNotificationCenter.DefaultCenter.AddObserver(
                            NSWindow.WillCloseNotification, o =>
                            {
                                NSNotificationCenter.DefaultCenter.RemoveObserver(observer);
                                o?.Dispose();
                                NSApplication.SharedApplication.AbortModal();
                            }, panel);
                    }

                    d.AlertStyle = NSAlertStyle.Warning;
                    d.MessageText = message;
                    d.InformativeText = information;

                    // The first added button receives response code 1000, which maps to
                    // PositiveActionClicked.
                    d.AddButton(firstButtonTitle);

                    // Without the second button, AlertSecondButtonReturn cannot occur, and only
                    // the positive result or a close can set the result.
                    if (!onlyShowPositiveButton)
                    {
                        d.AddButton(secondButtonTitle);
                    }

                    // RunModal blocks inside the posted lambda until a button is pressed or the
                    // close handler aborts the modal session.
                    var response = d.RunModal();
                    // Any code other than 1000 counts as negative: the second button (1001) and an
                    // aborted session from the close box alike.
                    if (response == AlertFirstButtonReturn)
                    {
                        tcs.SetResult(DialogResult.PositiveActionClicked);
                    }
                    else
                    {
                        tcs.SetResult(DialogResult.NegativeActionClicked);
                    }
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Single-button prompt. If the window is closed instead of the button pressed, the
        /// result is negative.
        /// </summary>
        public Task<DialogResult> ShowModalPrompt(string message, string information,
            string positiveButtonTitle = null, bool closeable = false, DialogIcon icon = DialogIcon.Information)
        {
            // Like ShowModalDialog, it is posted to the main thread, so the returned task
            // completes only after the prompt is dismissed.
            var tcs = new TaskCompletionSource<DialogResult>();

            positiveButtonTitle = positiveButtonTitle ?? Strings.clouddrive_desktop_preferences_okButton;

            BeginInvokeOnMainThread(() =>
            {
                using (var d = new NSAlert())
                {
                    if (closeable)
                    {
                        // The close box is added only on request. The close-notification handler
                        // below is registered either way.
                        d.Window.StyleMask |= NSWindowStyle.Closable;
                    }

                    // Maps the icon choice onto AppKit's alert style, which sets the icon AppKit
                    // shows.
                    d.AlertStyle = GetAlertStyle(icon);
                    d.MessageText = message;
                    d.InformativeText = information;

                    d.AddButton(positiveButtonTitle);

                    // A close of this alert's window runs the handler, which aborts the modal
                    // session so that RunModal returns a non-1000 code.
                    NSNotificationCenter.DefaultCenter.AddObserver(
                        NSWindow.WillCloseNotification, o =>
                        {
                            NSNotificationCenter.DefaultCenter.RemoveObserver(this);
                            o?.Dispose();
                            NSApplication.SharedApplication.AbortModal();
                        }, d.Window);

                    // The single button returns 1000; every other outcome falls to the negative
                    // branch.
                    var response = d.RunModal();
                    if (response == AlertFirstButtonReturn)
                    {
                        tcs.SetResult(DialogResult.PositiveActionClicked);
                    }
                    else
                    {
                        tcs.SetResult(DialogResult.NegativeActionClicked);
                    }
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Information gives Informational, Error gives Critical, and any other DialogIcon value
        /// falls back to Warning.
        /// </summary>
        private NSAlertStyle GetAlertStyle(DialogIcon icon)
        {
            switch (icon)
            {
                case DialogIcon.Information:
                    return NSAlertStyle.Informational;
                case DialogIcon.Error:
                    return NSAlertStyle.Critical;
                default:
                    return NSAlertStyle.Warning;
            }
        }

        /// <summary>
        /// Two-button warning with a "do not show again" checkbox. The button and checkbox outcomes
        /// are delivered through callbacks, and the returned task only signals that the dialog has
        /// closed.
        /// </summary>
        public Task ShowModalDialogWithSuppressionCheckbox(string warningText, string extraInformation,
            Action suppressionCheckboxAction = null, Action positiveButtonClicked = null, Action negativeButtonClicked = null,
            string positiveButtonTitle = null, string negativeButtonTitle = null)
        {
            // Null callbacks become no-ops, so the code below can call each one without null
            // checks.
            suppressionCheckboxAction = suppressionCheckboxAction ?? (() => { });
            positiveButtonClicked = positiveButtonClicked ?? (() => { });
            negativeButtonClicked = negativeButtonClicked ?? (() => { });

            // The bool value carries no meaning; it is always true and only marks completion.
            var tcs = new TaskCompletionSource<bool>();

            positiveButtonTitle = positiveButtonTitle ?? Strings.clouddrive_desktop_preferences_okButton;
            negativeButtonTitle = negativeButtonTitle ?? Strings.clouddrive_desktop_cancel;

            // Runs synchronously on the main thread, so by the time the task is returned the
            // callbacks have already run.
            InvokeOnMainThread(() =>
            {
                using (var d = new NSAlert())
                {
                    d.AlertStyle = NSAlertStyle.Warning;
                    d.MessageText = warningText;
                    d.InformativeText = extraInformation;
                    d.ShowsSuppressionButton = true;

                    d.AddButton(positiveButtonTitle);
                    d.AddButton(negativeButtonTitle);

                    var response = d.RunModal();
                    // The first button runs the positive callback and the second runs the negative
                    // callback. Any other response code runs neither.
                    if (response == AlertFirstButtonReturn)
                    {
                        positiveButtonClicked();
                    }
                    else if (response == AlertSecondButtonReturn)
                    {
                        negativeButtonClicked();
                    }

                    // The checkbox state is read after the button callback and independently of
                    // which button was pressed, so suppression can go with either choice.
                    if (d.SuppressionButton.State == NSCellStateValue.On)
                    {
                        suppressionCheckboxAction();
                    }

                    tcs.SetResult(true);
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Shows a critical crash alert synchronously on the main thread. Its second button copies
        /// a report to the pasteboard, and the task completes whichever button is pressed.
        /// </summary>
        public Task ShowCrash(string crashDescriptor, string crashType, string crashArtifact, [CanBeNull] string contentType)
        {
            var tcs = new TaskCompletionSource<bool>();

            InvokeOnMainThread(() =>
            {
                using (var d = new NSAlert())
                {
                    d.AlertStyle = NSAlertStyle.Critical;
                    d.ShowsHelp = true;
                    // Enables the alert's Help button; pressing it opens the support page in the
                    // default handler instead of closing the alert.
                    d.ShowHelp = _ => NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString(CloudDriveSupportUrl));
                    d.MessageText = "The application has performed an illegal action. This action has been logged and reported.";
                    d.InformativeText = "Please click the Copy Error button below and paste into an email to the dev team to review.";
                    d.AddButton("Ok");
                    // AddButton returns the NSButton, whose Tag holds the response code RunModal
                    // reports for it, so comparing against the Tag detects the "Copy Error" press.
                    var copyVal = d.AddButton("Copy Error");
                    var response = d.RunModal();
                    if (response == copyVal.Tag)
                    {
                        // Report layout: a separator, the crash descriptor and type, then app
                        // version, OS, .NET runtime and OS user name from App. Next come the
                        // content type (which may be null), a dashboard link built from device
                        // type, crash type and descriptor, a second separator, and finally the
                        // artifact.
                        var info = $"{Separator}\nCrashDescriptor: {crashDescriptor}\nCrashType: {crashType}\n" +
                                   $"Version: {App.Info.Version}\nOsBuildNumber: {App.Environment.OS}\n" +
                                   $"DotNet: {App.Environment.DotNet}\nUser: {App.Environment.OSUserName}\n" +
                                   $"ContentType: {contentType}\nLink: https://crash-tools.example/crashboard/?dtype={App.Info.DeviceTypeId}&ctype={crashType}&cdesc={crashDescriptor}\n{Separator}\n{crashArtifact}";
                        // Uses the string pasteboard type name; DeclareTypes must precede the
                        // write so that the general pasteboard accepts a value of that type.
                        var type = new[] { "NSStringPboardType" };
                        NSPasteboard.GeneralPasteboard.DeclareTypes(type, this);
                        NSPasteboard.GeneralPasteboard.SetStringForType(info, type[0]);
                    }

                    tcs.SetResult(true);
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Critical alert for a failed assertion. Continue just closes it, while the second button
        /// copies a report and then shuts the app down.
        /// </summary>
        public Task ShowTraceFail(string message, string detailMessage, string stackTrace)
        {
            var tcs = new TaskCompletionSource<bool>();

            InvokeOnMainThread(() =>
            {
                using (var d = new NSAlert())
                {
                    d.AlertStyle = NSAlertStyle.Critical;
                    d.ShowsHelp = true;
                    d.ShowHelp = _ => NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString(CloudDriveSupportUrl));
                    // With detailMessage null, the title is "Assert Fail" and the message becomes
                    // the body. Otherwise the message is the title and detailMessage the body.
                    d.MessageText = detailMessage == null ? "Assert Fail" : message;
                    d.InformativeText = detailMessage ?? message;
                    d.AddButton("Continue");
                    // The second button's Tag is its response code, compared below to detect this
                    // choice.
                    var copyVal = d.AddButton("Copy Error & Kill App");
                    var response = d.RunModal();
                    if (response == copyVal.Tag)
                    {
                        // Report text: a header with the app version, OS, runtime and user, a
                        // separator, and then the message, detail and stack trace each on its own
                        // line. A null detail leaves an empty line.
                        var info =
                            $"--------------------------\nType: Assert Fail\nVersion: {App.Info.Version}\nOS: {App.Environment.OS}\n" +
                            $"DotNet: {App.Environment.DotNet}\nUser: {App.Environment.OSUserName}\n{Separator}\n" +
                            $"{message}\n{detailMessage}\n{stackTrace}";
                        var type = new[] { "NSStringPboardType" };
                        NSPasteboard.GeneralPasteboard.DeclareTypes(type, this);
                        NSPasteboard.GeneralPasteboard.SetStringForType(info, type[0]);

                        // The shutdown service is looked up from Splat's Locator only at click
                        // time. It is called after the pasteboard write so the report is copied
                        // before Kill runs.
                        var shutdown = Locator.Current.GetService<IAppShutdown>();
                        shutdown.Kill();
                    }

                    tcs.SetResult(true);
                }
            });

            return tcs.Task;
        }
    }

    /// <summary>
    /// Open-panel delegate that decides which folders are shown enabled and which may be confirmed,
    /// based on a parent folder and a list of excluded folders.
    /// </summary>
    internal class OpenPanelValidationDelegate : NSOpenSavePanelDelegate
    {
        /// <summary>
        /// Folders that must not be chosen, either themselves or anything inside them.
        /// </summary>
        private readonly IReadOnlyCollection<string> _restrictedPaths;
        /// <summary>
        /// Root of the allowed tree; only its descendants pass final validation.
        /// </summary>
        private readonly string _parentPath;
        /// <summary>
        /// Text passed into the NSError raised when a confirmed choice is rejected.
        /// </summary>
        private readonly string _validationMessage;

        public OpenPanelValidationDelegate(string parentPath, IReadOnlyCollection<string> restrictedPaths, string validationMessage)
        {
            _parentPath = parentPath;
            _restrictedPaths = restrictedPaths;
            _validationMessage = validationMessage;
        }

        /// <summary>
        /// Entries failing Validate are shown disabled. Ancestors of the parent still pass, so the
        /// user can navigate down to it.
        /// </summary>
        public override bool ShouldEnableUrl(NSSavePanel panel, NSUrl url)
        {
            return Validate(url.Path);
        }

        public override bool ValidateUrl(NSSavePanel panel, NSUrl url, out NSError outError)
        {
            // The parent folder and its ancestors are enabled for browsing but rejected as a final choice.
            if (!Validate(url.Path) || PathEx.IsSamePath(url.Path, _parentPath) || !PathEx.IsPathChildOf(url.Path, _parentPath))
            {
                // Returning false with an error refuses the confirmation and keeps the panel open.
                outError = new NSError(new NSString(_validationMessage), 1);
                return false;
            }

            outError = null;
            return true;
        }

        /// <summary>
        /// A path passes when PathEx.IsPathChildOf holds between it and the parent in either
        /// direction, and it neither equals nor is a child of any restricted path. For example,
        /// with parent P and restricted P/Tmp: P/Docs passes, P's own ancestor passes for browsing,
        /// and P/Tmp/x fails.
        /// </summary>
        private bool Validate(string selectedPath)
        {
            var rootRestrictedPath = PathEx.IsPathChildOf(selectedPath, _parentPath);
            var backupChildIsIncluded = PathEx.IsPathChildOf(_parentPath, selectedPath);
            return (rootRestrictedPath || backupChildIsIncluded)
                   && !_restrictedPaths.Any(restrictedPath => PathEx.IsSamePath(selectedPath, restrictedPath)
                                                              || PathEx.IsPathChildOf(selectedPath, restrictedPath));
        }
    }
}
