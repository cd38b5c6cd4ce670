// Stands in for Xamarin.Mac Foundation.NSTask, Foundation (macOS base framework): a System.Diagnostics.Process (the macOS tools it names may be absent here: then Launch throws, as NSTask does for a missing launch path).
using System;
using System.IO;

namespace Foundation
{
    public class NSTask : NSObject
    {
        System.Diagnostics.Process _process;
        public NSTask() { }
        public string LaunchPath { get; set; }
        public string[] Arguments { get; set; } = new string[0];
        public string CurrentDirectoryPath { get; set; }
        public NSDictionary Environment { get; set; }
        public NSObject StandardOutput { get; set; }
        public NSObject StandardError { get; set; }
        public static NSTask LaunchFromPath(string path, string[] arguments) { var task = new NSTask { LaunchPath = path, Arguments = arguments }; task.Launch(); return task; }
        public void Launch()
        {
            // A macOS tool this machine lacks runs from the stand-ins' macos-tools folder when one stands in for it (osascript).
            var standIn = Path.Combine(AppContext.BaseDirectory, "macos-tools", Path.GetFileName(LaunchPath ?? ""));
            if (!File.Exists(LaunchPath) && File.Exists(standIn)) LaunchPath = standIn;
            if (!File.Exists(LaunchPath)) throw new NSErrorException(new NSError(NSError.NSCocoaErrorDomain, (nint)(long)NSCocoaError.FileNoSuchFile, new NSDictionary("NSLocalizedDescription", "launch path not accessible: " + LaunchPath)));
            var info = new System.Diagnostics.ProcessStartInfo(LaunchPath) { UseShellExecute = false, RedirectStandardOutput = StandardOutput is NSPipe, RedirectStandardError = StandardError is NSPipe, WorkingDirectory = CurrentDirectoryPath ?? "" };
            foreach (var a in Arguments ?? new string[0]) info.ArgumentList.Add(a);
            if (Environment != null) { info.Environment.Clear(); foreach (var kv in Environment) info.Environment[kv.Key.ToString()] = kv.Value?.ToString(); }
            _process = System.Diagnostics.Process.Start(info);
            if (StandardOutput is NSPipe output) output.Attach(_process.StandardOutput.BaseStream);
            if (StandardError is NSPipe error) error.Attach(_process.StandardError.BaseStream);
        }
        public void WaitUntilExit() => _process?.WaitForExit();
        public void Terminate() { try { _process?.Kill(); } catch (InvalidOperationException) { } }
        public bool IsRunning => _process != null && !_process.HasExited;
        public int TerminationStatus => _process?.HasExited == true ? _process.ExitCode : 0;
        public int ProcessIdentifier => _process?.Id ?? 0;
    }
}
