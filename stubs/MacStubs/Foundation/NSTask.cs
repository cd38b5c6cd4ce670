// Stands in for Xamarin.Mac Foundation.NSTask, Foundation (macOS base framework): a System.Diagnostics.Process (the macOS tools it names may be absent here: then Launch throws, as NSTask does for a missing launch path).
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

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
            var standIn = StandIn(Path.GetFileName(LaunchPath ?? ""));
            if (!File.Exists(LaunchPath) && File.Exists(standIn)) LaunchPath = standIn;
            // The same for a tool a shell script names by its macOS path (/bin/sh -c "/usr/bin/osascript ...").
            var arguments = (Arguments ?? new string[0]).ToArray();
            if (Path.GetFileName(LaunchPath) == "sh" && arguments.Length > 1 && arguments[0] == "-c")
                arguments[1] = Regex.Replace(arguments[1], @"(?<=^|\s)/(usr/)?s?bin/([\w.-]+)", m => !File.Exists(m.Value) && File.Exists(StandIn(m.Groups[2].Value)) ? "'" + StandIn(m.Groups[2].Value).Replace("'", "'\\''") + "'" : m.Value);
            if (!File.Exists(LaunchPath)) throw new NSErrorException(new NSError(NSError.NSCocoaErrorDomain, (nint)(long)NSCocoaError.FileNoSuchFile, new NSDictionary("NSLocalizedDescription", "launch path not accessible: " + LaunchPath)));
            var info = new System.Diagnostics.ProcessStartInfo(LaunchPath) { UseShellExecute = false, RedirectStandardOutput = StandardOutput is NSPipe, RedirectStandardError = StandardError is NSPipe, WorkingDirectory = CurrentDirectoryPath ?? "" };
            foreach (var a in arguments) info.ArgumentList.Add(a);
            if (Environment != null) { info.Environment.Clear(); foreach (var kv in Environment) info.Environment[kv.Key.ToString()] = kv.Value?.ToString(); }
            _process = System.Diagnostics.Process.Start(info);
            if (StandardOutput is NSPipe output) output.Attach(_process.StandardOutput.BaseStream);
            if (StandardError is NSPipe error) error.Attach(_process.StandardError.BaseStream);
        }
        static string StandIn(string tool) => Path.Combine(AppContext.BaseDirectory, "macos-tools", tool);
        public void WaitUntilExit() => _process?.WaitForExit();
        public void Terminate() { try { _process?.Kill(); } catch (InvalidOperationException) { } }
        public bool IsRunning => _process != null && !_process.HasExited;
        public int TerminationStatus => _process?.HasExited == true ? _process.ExitCode : 0;
        public int ProcessIdentifier => _process?.Id ?? 0;
    }
}
