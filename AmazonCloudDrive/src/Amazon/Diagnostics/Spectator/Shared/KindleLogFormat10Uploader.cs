/*
 * Uploads files through DetUploader, passing "KindleLogFormat-1.0" and "metrics" to it, and
 * records a health metric from each upload's result. Upload checks its argument, awaits the base
 * upload, records success or failure, then returns the same tuple unchanged.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using Amazon.Auth.Map;
using IAppInfo = Amazon.CloudDrive.IAppInfo;
using Amazon.CloudDrive;

namespace Amazon.Diagnostics.Spectator.Shared
{
    [ExcludeFromCodeCoverage]
    public class KindleLogFormat10Uploader : DetUploader
    {
        public KindleLogFormat10Uploader(HttpClient httpClient, IAppInfo appInfo, INetworkDetector detector) :
            base(httpClient, appInfo, detector, "KindleLogFormat-1.0", "metrics")
        {
            // These null checks run only after the base constructor has already received the same
            // arguments.
            _ = httpClient ?? throw new ArgumentNullException(nameof (httpClient));
            _ = appInfo ?? throw new ArgumentNullException(nameof (appInfo));
            _ = detector ?? throw new ArgumentNullException(nameof (detector));
        }

        public override async Task<(bool Success, HttpRequestMessage RequestMessage, HttpResponseMessage ResponseMessage)>
            Upload(FileInfo fileInfo)
        {
            _ = fileInfo ?? throw new ArgumentNullException(nameof (fileInfo));
            // A success records the success metric.
            var result = await base.Upload(fileInfo).ConfigureAwait(false);
            if (result.Success)
            {
                App.AddHealthMetric(HealthMetrics.DetMetrics.UploadSuccess);
            }
            else if (null != result.ResponseMessage)
            {
                // A failure counts only when a response message exists, so a result with no
                // response adds neither metric.
                App.AddHealthMetric(HealthMetrics.DetMetrics.UploadFailed);
            }

            return result;
        }
    }
}
