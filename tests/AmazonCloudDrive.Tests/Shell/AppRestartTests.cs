using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace AmazonCloudDrive.Tests.Shell
{
    /// <summary>
    /// The restart, in the app's own process: started with a refresh token the sign-in server does
    /// not know, the app restarts signed out (AppRestartInvalidRefreshTokenHandler -> AppRestart),
    /// whose Resources/quit_and_restart_app.scpt (osascript, its stand-in) quits it and opens it again.
    /// (The start goes on after the restart is asked for and may crash and ask again: each script
    /// then quits it and opens it, as Launch Services does, so one app runs.)
    /// </summary>
    [Collection(LocalServerFixture.Collection)]
    public class AppRestartTests
    {
        private readonly LocalServerFixture _server;

        public AppRestartTests(LocalServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task AnUnknownRefreshTokenQuitsTheAppAndOpensItAgainWithTheRestartFlag()
        {
            var home = Directory.CreateTempSubdirectory("clouddrive-restart").FullName;
            var storage = Directory.CreateDirectory(Path.Combine(home, "Library", "Application Support", "CloudDrive")).FullName;
            File.WriteAllText(Path.Combine(storage, "amzp-rt"), "revoked");
            var log = Path.Combine(home, "Library", "Logs", "CloudDrive", "AmazonCloudDrive.log");
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "AmazonCloudDrive.dll"));
            info.Environment["HOME"] = home;
            info.Environment["CLOUDDRIVE_LOCAL_SERVER"] = _server.BaseUrl;
            using var app = Process.Start(info);
            app.BeginOutputReadLine();
            app.BeginErrorReadLine();
            try
            {
                var deadline = DateTime.UtcNow.AddSeconds(30);
                while (!CommandLines(log).Any(l => l.Contains("\"--source-restart\"")) && DateTime.UtcNow < deadline)
                {
                    await Task.Delay(200);
                }

                // The first app is gone, and the one opened again, alone, runs with the restart flag.
                Assert.True(app.HasExited);
                var opened = Assert.Single(Started(home), p => ProcFile(p, "cmdline").ElementAtOrDefault(1)?.EndsWith("AmazonCloudDrive.dll") == true);
                Assert.Contains("--source-restart", ProcFile(opened, "cmdline"));
            }
            finally
            {
                // What the test started: the app, the script and the app it opened (they carry its
                // HOME; one the script was opening as they were killed shows up in the next round).
                for (var round = 0; round < 5 && Started(home).Append(app).Any(p => !p.HasExited); round++)
                {
                    foreach (var process in Started(home).Append(app))
                    {
                        try { process.Kill(true); process.WaitForExit(5000); } catch (InvalidOperationException) { }
                    }

                    await Task.Delay(500);
                }

                Directory.Delete(home, true);
            }
        }

        // The "commandline [...]" lines the app logs at each start.
        private static string[] CommandLines(string log)
        {
            if (!File.Exists(log)) return Array.Empty<string>();
            using var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
            return reader.ReadToEnd().Split('\n').Where(l => l.Contains("] commandline [")).ToArray();
        }

        private static Process[] Started(string home)
        {
            return Process.GetProcesses().Where(p => ProcFile(p, "environ").Contains("HOME=" + home)).ToArray();
        }

        // The strings of /proc/PID/cmdline or environ; none once the process is gone or not ours.
        private static string[] ProcFile(Process process, string name)
        {
            try { return File.ReadAllText($"/proc/{process.Id}/{name}").Split('\0'); }
            catch (IOException) { return Array.Empty<string>(); }
            catch (UnauthorizedAccessException) { return Array.Empty<string>(); }
        }
    }
}
