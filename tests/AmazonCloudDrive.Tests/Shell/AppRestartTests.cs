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

                // The first app is gone, and the one opened again runs with the restart flag.
                Assert.True(app.HasExited);
                Assert.Contains(Started(home), p => File.ReadAllText($"/proc/{p.Id}/cmdline").Split('\0').Contains("--source-restart"));
            }
            finally
            {
                // What the test started: the app, the script and the app it opened (they carry its HOME).
                foreach (var process in Started(home).Append(app))
                {
                    try { process.Kill(true); process.WaitForExit(5000); } catch (InvalidOperationException) { }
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
            return Process.GetProcesses().Where(p =>
            {
                try { return File.ReadAllText($"/proc/{p.Id}/environ").Split('\0').Contains("HOME=" + home); }
                catch (IOException) { return false; }
                catch (UnauthorizedAccessException) { return false; }
            }).ToArray();
        }
    }
}
