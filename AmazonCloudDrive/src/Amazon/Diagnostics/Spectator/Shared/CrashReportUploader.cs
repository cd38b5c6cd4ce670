/*
 * Crash-report uploader that first checks the file's age against a configured lifetime. Files
 * created earlier than now minus DeleteCrashLogsTimeInSeconds are deleted locally and reported as
 * not uploaded. Younger files go to the DetUploader base, which is set up with the "CrashReport"
 * and "crash" arguments.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using Amazon.Auth.Map;
using IAppInfo = Amazon.CloudDrive.IAppInfo;
using Amazon.CloudDrive;
using Serilog.Events;

namespace Amazon.Diagnostics.Spectator.Shared
{
    [ExcludeFromCodeCoverage]
    public class CrashReportUploader : DetUploader
    {
        private readonly IAppSettings _appSettings;

        public CrashReportUploader(HttpClient httpClient, IAppInfo appInfo, INetworkDetector detector, IAppSettings appSettings) : base(httpClient,
            appInfo, detector, "CrashReport", "crash")
        {
            // These checks run only after the base constructor has already received the arguments.
            _ = httpClient ?? throw new ArgumentNullException(nameof (httpClient));
            _ = appInfo ?? throw new ArgumentNullException(nameof (appInfo));
            _ = detector ?? throw new ArgumentNullException(nameof (detector));
            _ = appSettings ?? throw new ArgumentNullException(nameof (appSettings));
            _appSettings = appSettings;
        }

        public override async Task<(bool Success, HttpRequestMessage RequestMessage, HttpResponseMessage
            ResponseMessage)>
            Upload(FileInfo fileInfo)
        {
            _ = fileInfo ?? throw new ArgumentNullException(nameof (fileInfo));
            // Example: with a setting of 3600, a file created two hours ago falls before the
            // threshold and is deleted instead of uploaded.
            var deletionThresholdDate =
                DateTimeOffset.Now -
                TimeSpan.FromSeconds((double) _appSettings.DeleteCrashLogsTimeInSeconds);
            var path = fileInfo.FullName;
            // CreationTime is a DateTime and is converted implicitly to DateTimeOffset for this
            // comparison.
            if (fileInfo.CreationTime < deletionThresholdDate)
            {
                fileInfo.Delete();
                App.Logger.Information("deleting crash file {filePath} because it exceeds the configured lifetime", path);
                // On this path both messages are null, so callers must check Success before using
                // them.
                return (false, null, null);
            }
            
            return await base.Upload(fileInfo).ConfigureAwait(false);
        }
    }
}
