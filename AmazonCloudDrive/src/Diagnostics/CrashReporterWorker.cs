/*
 * Uploads crash report files from the crash logs folder on a timer, oldest first, and returns how
 * many were sent. Start subscribes to the timer and Stop ends the subscription. Each tick, and the
 * startup task, call UploadCrashReports, and a shared flag keeps only one run going at a time.
 * Failures are logged and the files are left in the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Workers;
using Amazon.Diagnostics.Spectator;
using Amazon.Diagnostics.Spectator.Shared;
using Serilog;

namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// Uploads the crash reports the crash report sink wrote (and the native crash logs moved
    /// beside them) every SendCrashLogsTimeInSeconds. An uploaded report is deleted by the
    /// uploader; a failed one stays for the next tick.
    /// </summary>
    public class CrashReporterWorker : IWorker
    {
        private readonly CrashReportUploader _uploader;
        private readonly TickTockTimer _timer;
        private readonly IAppInfo _appInfo;
        private readonly IAppSettings _appSettings;
        private readonly ILogger _logger;
        /// <summary>
        /// The timer subscription, set by Start and disposed and cleared by Stop.
        /// </summary>
        private IDisposable? _unsubscribeTimer;
        /// <summary>
        /// 1 while a run is uploading and 0 otherwise, switched only with Interlocked so ticks and
        /// the startup run cannot overlap.
        /// </summary>
        private int _uploading;

        public CrashReporterWorker(CrashReportUploader uploader, TickTockTimer timer, IAppInfo appInfo, IAppSettings appSettings, ILogger logger)
        {
            _uploader = uploader ?? throw new ArgumentNullException(nameof(uploader));
            _timer = timer ?? throw new ArgumentNullException(nameof(timer));
            _appInfo = appInfo ?? throw new ArgumentNullException(nameof(appInfo));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.CrashReporter;

        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.CrashReporter;

        public Action<Exception>? UnhandledException { get; set; }

        public Task<bool> Start()
        {
            // The interval is given as a function rather than a value, and the tick discards the
            // upload task, so a slow run does not hold up the timer and the _uploading flag
            // handles any overlap.
            _unsubscribeTimer = _timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.SendCrashLogsTimeInSeconds),
                tick => _ = UploadCrashReports(int.MaxValue), UnhandledException, DateTimeOffset.Now);
            return Task.FromResult(true);
        }

        public Task<bool> Stop()
        {
            // Only future ticks stop here; a run already uploading goes on to its end.
            _unsubscribeTimer?.Dispose();
            _unsubscribeTimer = null;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Uploads at most maxCount reports, oldest first, and returns how many were sent. A run
        /// that starts while another is going does nothing.
        /// </summary>
        public async Task<int> UploadCrashReports(int maxCount)
        {
            // Exchange sets the flag and returns its old value in one step; an old value of 1
            // means another run holds it, so this one returns 0.
            if (System.Threading.Interlocked.Exchange(ref _uploading, 1) == 1)
            {
                return 0;
            }

            try
            {
                if (!Directory.Exists(_appInfo.CrashLogsPath))
                {
                    return 0;
                }

                // Only files with the crash extension are taken, ordered by last write time in
                // UTC. With int.MaxValue from the timer, Take keeps every file.
                var files = new DirectoryInfo(_appInfo.CrashLogsPath)
                    .GetFiles("*" + CrashReportSink.CrashExtension)
                    .OrderBy(f => f.LastWriteTimeUtc)
                    .Take(maxCount);
                var uploaded = 0;
                foreach (var file in files)
                {
                    var (success, _, _) = await _uploader.Upload(file).ConfigureAwait(false);
                    if (success)
                    {
                        uploaded++;
                    }
                    else
                    {
                        // The failed file is logged and skipped, and the loop goes on with the
                        // next one.
                        _logger.Warning("Failed to upload crash report {file}", file.FullName);
                    }
                }

                return uploaded;
            }
            finally
            {
                // The flag is reset in finally so that the early return for a missing folder, or
                // an exception from an upload, cannot leave it set and block every later run.
                System.Threading.Interlocked.Exchange(ref _uploading, 0);
            }
        }
    }
}
