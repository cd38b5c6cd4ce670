using AppKit;
using Foundation;
using Serilog.Events;
using System;
using System.IO;

namespace Amazon.CloudDrive.Infrastructure
{
    public class AppStartup : IAppStartup
    {
        /// <summary>
        /// Error domain for osascript failures; the error code is the script's exit status.
        /// </summary>
        private const string LoginItemsErrorDomain = "AmazonDriveStartup";

        public bool SetApplicationStartupStatus(bool shouldSetApplicationAsStartupItem)
        {
            // Recorded before any work, so a failed attempt still shows up.
            App.AddHealthMetricWithPivot(HealthMetrics.Startup.StartOnStartup, Pivots.Attempt.Attempt);

            try
            {
                var result = shouldSetApplicationAsStartupItem
                    ? AddAppToLoginItems()
                    : RemoveAppToLoginItems();

                // Reached only when no exception was thrown.
                App.AddHealthMetric(HealthMetrics.Startup.StartOnStartup, result ? 1 : 0);

                return result;
            }
            catch (NSErrorException e)
            {
                App.Logger.Error(e, "[StartOnStartup] Failed to set application startup status");
                return false;
            }
        }

        public bool GetApplicationStartupStatus()
        {
            var result = AppInLoginItems();

            App.Logger.Information($"[StartOnStartup] Current startup setting: {result}");

            return result;
        }

        private static bool AddAppToLoginItems()
        {
            // Already listed, so no duplicate entry is added.
            if (AppInLoginItems())
            {
                return true;
            }

            var appName = Path.GetFileNameWithoutExtension(NSBundle.MainBundle.BundlePath);
            var path = NSBundle.MainBundle.BundlePath;

            // Thread.CurrentPrincipal loses scope before the end of script execution, so instead of using the Using Block with NSAppleScript
            // we are calling /usr/bin/osascript
            // The name and path are passed to the script as arguments.
            var script = "tell application \"System Events\" to make login item at end with properties {name:item 1 of argv, path:item 2 of argv, hidden:false}";

            // Launch an osascript process
            var task = NSTask.LaunchFromPath("/usr/bin/osascript", new[] { "-e", "on run argv", "-e", script, "-e", "end run", appName, path });
            task.WaitUntilExit();

            if (task.TerminationStatus != 0)
            {
                throw new NSErrorException(NSError.FromDomain(new NSString(LoginItemsErrorDomain), task.TerminationStatus));
            }

            // Success is judged by re-reading the login items, not by the exit status alone.
            return AppInLoginItems();
        }

        private static bool RemoveAppToLoginItems()
        {
            var count = 0;
            // Deletes by name up to five times, since several login items can share the app's
            // name; the cap ends the loop if an item keeps reappearing.
            while (AppInLoginItems() && count < 5)
            {
                count++;

                var appName = Path.GetFileNameWithoutExtension(NSBundle.MainBundle.BundlePath);
                var script = "tell application \"System Events\" to delete login item (item 1 of argv)";

                var task = NSTask.LaunchFromPath("/usr/bin/osascript", new[] { "-e", "on run argv", "-e", script, "-e", "end run", appName });
                task.WaitUntilExit();

                if (task.TerminationStatus != 0)
                {
                    throw new NSErrorException(NSError.FromDomain(new NSString(LoginItemsErrorDomain), task.TerminationStatus));
                }
            }

            return !AppInLoginItems();
        }

        private static bool AppInLoginItems()
        {
            // Matches by bundle file name without extension, e.g. "Example.app" becomes "Example".
            var appName = Path.GetFileNameWithoutExtension(NSBundle.MainBundle.BundlePath);
 
            // Set up the pipe and task for script execution
            var getLoginItemsScriptTask = new NSTask();

            // Thread.CurrentPrincipal loses scope before the end of script execution, so instead of using the Using Block with NSAppleScript,
            // just call /usr/bin/osascript and get string output of command.
            var script = "tell application \"System Events\" to get the name of every login item";
            
            var console = "s"; // Print results in recompilable source form, so names are quoted
            
            getLoginItemsScriptTask.LaunchPath = "/usr/bin/osascript";
            
            getLoginItemsScriptTask.Arguments = new[] { "-e", script, "-s", console };
            var loginItemsPipe = new NSPipe();
            getLoginItemsScriptTask.StandardOutput = loginItemsPipe; // Pipe stdout to our loginItemsPipe
            // Errors share the same pipe, so a failing query yields text that is searched like a
            // normal list.
            getLoginItemsScriptTask.StandardError = loginItemsPipe; // Pipe stderr to our loginItemsPipe
            getLoginItemsScriptTask.Launch();
            getLoginItemsScriptTask.WaitUntilExit();

            // read output.
            var fileHandle = loginItemsPipe.ReadHandle;
            // Read only after the process has exited, and decoded as ASCII.
            var s = new NSString(fileHandle.AvailableData(), NSStringEncoding.ASCIIStringEncoding);
            // Matching the quoted name avoids a hit on a longer item that merely contains it, e.g.
            // "Example" inside "Example Helper".
            var pathString = new NSString("\"" + appName + "\"");
            
            return s.Contains(pathString);
        }
    }
}
