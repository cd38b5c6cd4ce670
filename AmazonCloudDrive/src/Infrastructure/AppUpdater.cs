/*
 * Downloads a zipped installer app, unpacks it into a temporary directory, checks its code
 * signature and launches it, reporting each stage as a health metric. Update is the entry point:
 * an interlocked flag lets only one run at a time, and every exit path, whether success, early
 * return or exception, clears that flag in the finally block. The download is watched by a sliding
 * read timeout whose callback, DownloadTimeout, cancels the stream when reads stall or fall below
 * a minimum rate. IsCertificateValid shells out to codesign twice, first for a strict signature
 * check and then to read the signing authority.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using AppKit;
using Foundation;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive.Infrastructure
{
    public class AppUpdater : IAppUpdater
    {
        private const string StubInstallerZipName = "AmazonPhotosInstallerApp.zip";
        private const string StubInstallerName = "Amazon Photos Installer.app";
        private readonly IHttpClient _client;
        private readonly ILogger _logger;
        private readonly IAppShutdown _appShutdown;
        private readonly IAppInfo _appInfo;
        private readonly IAppSettings _appSettings;
        /// <summary>
        /// 0 when idle and 1 while Update is running; it is only changed with Interlocked.Exchange.
        /// </summary>
        private volatile int _updateRunning;

        public AppUpdater(IHttpClient client, ILogger logger, IAppShutdown appShutdown, IAppInfo appInfo, IAppSettings appSettings)
        {
            _client = client;
            _logger = logger;
            _appShutdown = appShutdown;
            _appInfo = appInfo;
            _appSettings = appSettings;
        }

        /// <summary>
        /// Returns true only when both checks pass; any exception is written to the crash log and
        /// counted as invalid.
        /// </summary>
        private bool IsCertificateValid(string filePath)
        {
            try
            {
                // The requirement "anchor apple generic" accepts only signatures whose certificate
                // chain ends at Apple's root, and --deep also verifies nested code inside the
                // bundle; a non-zero exit status means verification failed.
                var verifyTask = NSTask.LaunchFromPath("/usr/bin/codesign",
                    new[]
                    {
                        "--verify",
                        "--deep",
                        "--strict",
                        "-R=anchor apple generic",
                        filePath
                    });
                verifyTask.WaitUntilExit();

                if (verifyTask.TerminationStatus != 0)
                {
                    _logger.Error("Code signature verification failed for {0}", filePath);
                    return false;
                }

                // With sh -c, the empty string becomes $0 and filePath becomes $1, so the path
                // reaches codesign as one quoted argument and is never parsed as shell text.
                var task = new NSTask
                {
                    LaunchPath = "/bin/sh",
                    Arguments = new[]
                    {
                        "-c",
                        @"codesign -dvvv ""$1""",
                        "",
                        filePath
                    },
                };
                var pipe = new NSPipe();
                // Both streams feed one pipe so the details are captured whichever stream codesign
                // writes them to.
                task.StandardOutput = pipe;
                task.StandardError = pipe;
                task.Launch();
                task.WaitUntilExit();

                var readHandle = pipe.ReadHandle;
                var data = readHandle.AvailableData();
                var result = new NSString(data, NSStringEncoding.ASCIIStringEncoding);

                // Only the first Authority= line is checked, which in codesign's listing is the
                // certificate that signed the bundle; the expected name must appear in it, and
                // output without any Authority line fails.
                foreach (var line in result.ToString().Split('\n'))
                {
                    if (line.StartsWith("Authority=", StringComparison.Ordinal))
                    {
                        return line.Contains("Contoso Signing Corp");
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                App.WriteCrashLog(HealthMetrics.Crash.Updater, ex);
                return false;
            }
        }

        public async Task<bool> Update(IUpdateSettings settings, string arguments)
        {
            // there may already be an update running while the user is still able to select the update menu item
            if (Interlocked.Exchange(ref _updateRunning, 1) == 1)
            {
                // A concurrent call returns true at once, without waiting for the running update
                // or learning its result.
                return true;
            }

            var tempPath = Amazon.CloudDrive.Helpers.PathEx.GetOrCreateTempDirectory();
            var installerZipPath = Path.Combine(tempPath, StubInstallerZipName);
            var installerPath = Path.Combine(tempPath, StubInstallerName);

            try
            {
                var fileManager = new NSFileManager();

                // error stays null unless Remove runs, so the check below only fires when deleting
                // a leftover zip from an earlier run fails.
                NSError error = null;
                if (fileManager.FileExists(installerZipPath))
                {
                    fileManager.Remove(installerZipPath, out error);
                }

                if (error != null)
                {
                    throw new NSErrorException(error);
                }

                App.AddHealthMetric(HealthMetrics.Updater.Downloading);

                var request = new HttpRequestMessage(HttpMethod.Get, settings.StubInstallerUrl);
                request.Headers.UserAgent.Add(new ProductInfoHeaderValue(_appInfo.HttpUserAgentName, _appInfo.Version));

                var response = await _client.SendAsync(request);

                if (!response.IsSuccessStatusCode)
                {
                    App.AddHealthMetric(HealthMetrics.Updater.InstallerNotFound);
                    return false;
                }

                _logger.Information("Successfully downloaded installer to temp path: {0}", installerZipPath);

                // FileMode.Create truncates any existing file; the slow-transfer monitor wraps
                // only the copy and is disposed right after it finishes.
                using (var installerStream = File.Open(installerZipPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    using var s = await response.Content.ReadAsStreamAsync();
                    using var inputStream = new CancellableStream(s, null, true);
                    using (inputStream.SlidingReadTimeout(TimeSpan.FromSeconds(_appSettings.CloudDriveServiceDownloadTimeoutInSeconds), _appSettings.CloudDriveServiceDownloadMinTransferBytesPerSecond, _appSettings.MaxConsecutiveSlowDownloadEvents,
                        DownloadTimeout))
                    {
                        await inputStream.CopyToAsync(installerStream);
                    }
                }

                // unzip -o overwrites files left by an earlier extraction without prompting; its
                // exit status is not read, so the existence check below is what detects a failed
                // unpack.
                NSTask.LaunchFromPath("/bin/sh",
                    new[]
                    {
                        "-c",
                        @"unzip -o ""$1"" -d ""$2""",
                        "",
                        installerZipPath,
                        tempPath
                    }
                ).WaitUntilExit();

                _logger.Information("Successfully unzipped installer to temp path: {0}", installerPath);

                if (!fileManager.FileExists(installerPath))
                {
                    _logger.Error("Unzipped installer not found at {0}", installerPath);
                    App.AddHealthMetric(HealthMetrics.Updater.InstallerNotFound);
                    return false;
                }

                if (!IsCertificateValid(installerPath))
                {
                    App.AddHealthMetric(HealthMetrics.Updater.CertificateInvalid);
                    return false;
                }

                App.AddHealthMetric(HealthMetrics.Updater.Started);

                await Task.Delay(500);

                // The arguments string goes after --args to the launched app as a single argument,
                // and positional parameters keep both it and the path out of the shell text.
                NSTask.LaunchFromPath("/bin/sh",
                    new[]
                    {
                        "-c",
                        @"open ""$1"" --args ""$2""",
                        "",
                        installerPath,
                        arguments
                    }
                ).WaitUntilExit();

                // Polls for the installer's bundle identifier up to 120 times, 250 ms apart, so
                // the installer has about 30 seconds to appear before the launch is counted as
                // failed.
                for (var i = 0; i < 120; i++)
                {
                    if (NSRunningApplication.GetRunningApplications("com.amazon.clouddrive.mac.installer").Length > 0)
                    {
                        _logger.Information("Running installer bundle id is found. BundleId: {0}", "com.amazon.clouddrive.mac.installer");
                        return true;
                    }

                    await Task.Delay(250).ConfigureAwait(false);
                }

                App.AddHealthMetric(HealthMetrics.Updater.FailedToLaunchInstaller);

                return false;
            }
            catch (ObservableStreamTimeoutException)
            {
                // A timeout is counted as a download timeout, while any other exception is counted
                // as a general failure and written to the crash log.
                App.AddHealthMetric(HealthMetrics.Updater.InstallerDownloadFailedTimeout);
                return false;
            }
            catch (Exception e)
            {
                App.AddHealthMetric(HealthMetrics.Updater.Failed);
                App.WriteCrashLog(HealthMetrics.Crash.Updater, e);
                return false;
            }
            finally
            {
                // Runs on every exit path, including the early returns, so a finished or failed
                // attempt lets the next call through.
                App.ShuttingDown = false;
                Interlocked.Exchange(ref _updateRunning, 0);
            }
        }

        /// <summary>
        /// Each known reason records its own metric and cancels the stream with an
        /// ObservableStreamTimeoutException whose message quotes the configured limit in seconds or
        /// bytes per second; any other reason throws.
        /// </summary>
        void DownloadTimeout(CancellableStream s, ObservableStreamTimeoutReason reason)
        {
            switch (reason)
            {
                case ObservableStreamTimeoutReason.ReadTimeout:
                    App.AddHealthMetric(HealthMetrics.Updater.InstallerDownloadFailedTimeout);
                    s.Cancel(new ObservableStreamTimeoutException($"{s} timed out because {reason} of longer than {_appSettings.CloudDriveServiceDownloadTimeoutInSeconds} seconds", reason));
                    break;
                case ObservableStreamTimeoutReason.SlowConnection:
                    App.AddHealthMetric(HealthMetrics.Updater.InstallerDownloadFailedSlowConnection);
                    s.Cancel(new ObservableStreamTimeoutException($"{s} timed out because {reason} of slower than {_appSettings.CloudDriveServiceDownloadMinTransferBytesPerSecond} bytes/second", reason));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(reason), reason, null);
            }
        }
    }
}
