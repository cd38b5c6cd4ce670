/*
 * Program entry point: initializes AppKit, installs AppDelegate and runs the event loop. Any
 * exception that escapes is written to the crash log and rethrown with its stack trace intact.
 */
using System;
using AppKit;
using JetBrains.Annotations;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// The native program, Amazon Photos has been launched from
    /// </summary>
    public static class MainClass
    {
        #region Application Entry Point
        public static void Main([CanBeNull] string[] args)
        {
            try
            {
                NSApplication.Init();
                NSApplication app = NSApplication.SharedApplication;
                app.Delegate = new AppDelegate();
                app.Run();
            } catch(Exception ex)
            {
                App.WriteCrashLog(HealthMetrics.Crash.MainClass, ex);
                throw;
            }

        }
        #endregion
    }
}
