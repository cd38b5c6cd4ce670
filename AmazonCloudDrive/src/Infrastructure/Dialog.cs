/*
 * Shows modal macOS alerts from any thread: each method queues work on the thread pool, which then
 * runs the alert synchronously on the main thread, so the returned task completes after the user
 * dismisses it.
 */
using System;
using AppKit;
using Foundation;

namespace Amazon.CloudDrive.Infrastructure
{
    public class Dialog : NSObject
    {
        public System.Threading.Tasks.Task ShowWarning(string message, string information, Action okClicked)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                InvokeOnMainThread(() =>
                {
                    using var alert = new NSAlert();
                    alert.AlertStyle = NSAlertStyle.Warning;
                    alert.MessageText = message;
                    alert.InformativeText = information;

                    // 1000 is NSAlertFirstButtonReturn; with no buttons added the alert shows a
                    // single default button, so okClicked runs on the main thread when that button
                    // is pressed.
                    if (alert.RunModal() == 1000)
                    {
                        okClicked();
                    }
                });
            });
        }

        public System.Threading.Tasks.Task ShowCrash(Exception exc)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                InvokeOnMainThread(() =>
                {
                    using var alert = new NSAlert();
                    alert.AlertStyle = NSAlertStyle.Critical;
                    alert.ShowsHelp = true;
                    // The help button opens a fixed issue-tracker web address in the default
                    // browser; the informative text is the exception's full ToString, including
                    // its stack trace.
                    alert.ShowHelp = _ => NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString("https://issues.tracker.example/secure/CreateIssue.jspa?pid=13400&issuetype=1&customfield_12311=12702"));
                    alert.MessageText = "The application has performed an illegal action. This action has been logged and reported.";
                    alert.InformativeText = exc.ToString();
                    alert.RunModal();
                });
            });
        }
    }
}
