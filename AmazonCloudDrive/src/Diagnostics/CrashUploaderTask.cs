using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.StartupTasks;

namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// At start, turns the native crash logs of the last runs into crash reports and uploads up to
    /// MaxCrashLogsToForceUploadOnStartup of them before the crash reporter worker takes over.
    /// </summary>
    public class CrashUploaderTask : StartupTask
    {
        private readonly CrashReporterWorker _crashReporter;
        private readonly IAppSettings _appSettings;

        public CrashUploaderTask(CrashReporterWorker crashReporter, IAppSettings appSettings)
        {
            _crashReporter = crashReporter ?? throw new ArgumentNullException(nameof(crashReporter));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
        }

        protected override async Task InternalRun(StartupContext args)
        {
            App.PrepareNativeCrashLogsForUpload();
            var uploaded = await _crashReporter.UploadCrashReports(_appSettings.MaxCrashLogsToForceUploadOnStartup).ConfigureAwait(false);
            App.Logger.Information("Uploaded {count} crash reports at startup", uploaded);
        }
    }
}
