using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace AmazonCloudDrive.Tests.Shell
{
    /// <summary>
    /// The app's own process quitting. The restart: started with a refresh token the sign-in server does
    /// not know, the app restarts signed out (AppRestartInvalidRefreshTokenHandler -> AppRestart),
    /// whose Resources/quit_and_restart_app.scpt (osascript, its stand-in) quits it and opens it again.
    /// (The start goes on after the restart is asked for and may crash and ask again: each script
    /// then quits it and opens it, as Launch Services does, so one app runs.) The kill switch: an
    /// unanswered kill dialog quits it once its time limit is up.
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
            using var app = StartApp(home);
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
                await StopAsync(home, app);
            }
        }

        [Fact]
        public async Task AnUnansweredKillDialogQuitsTheAppAfterItsTimeLimit()
        {
            var home = Directory.CreateTempSubdirectory("clouddrive-kill").FullName;
            var storage = Directory.CreateDirectory(Path.Combine(home, "Library", "Application Support", "CloudDrive")).FullName;
            // The time limit an earlier start kept from the remote settings.
            File.WriteAllText(Path.Combine(storage, "app-settings.json"), @"{ ""killMessageShowTimeInSeconds"": 2 }");
            var kill = Path.Combine(_server.DataDir, "docs", "killswitch.example", "kill", "all.kill");
            Directory.CreateDirectory(Path.GetDirectoryName(kill));
            File.WriteAllText(kill, @"{ ""message"": ""Closed"" }");
            var alerts = new System.Collections.Concurrent.ConcurrentQueue<string>();
            using var app = StartApp(home, (_, e) => { if (e.Data?.StartsWith("alert: Closed") == true) alerts.Enqueue(e.Data); });
            try
            {
                // Nobody answers the dialog.
                Assert.True(app.WaitForExit(30000));
                Assert.Single(alerts);
            }
            finally
            {
                File.Delete(kill);
                await StopAsync(home, app);
            }
        }

        private Process StartApp(string home, DataReceivedEventHandler output = null)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "AmazonCloudDrive.dll"));
            info.Environment["HOME"] = home;
            info.Environment["CLOUDDRIVE_LOCAL_SERVER"] = _server.BaseUrl;
            var app = Process.Start(info);
            app.OutputDataReceived += output;
            app.BeginOutputReadLine();
            app.BeginErrorReadLine();
            return app;
        }

        // What the test started: the app, the script and the app it opened (they carry its
        // HOME; one the script was opening as they were killed shows up in the next round).
        private static async Task StopAsync(string home, Process app)
        {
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
