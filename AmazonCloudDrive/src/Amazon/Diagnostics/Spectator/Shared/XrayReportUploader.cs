/*
 * DetUploader subclass for reports, set up with the "Logs" and "report" arguments; it adds no
 * upload logic of its own.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using Amazon.Auth.Map;
using IAppInfo = Amazon.CloudDrive.IAppInfo;
using Amazon.CloudDrive;

namespace Amazon.Diagnostics.Spectator.Shared
{
    [ExcludeFromCodeCoverage]
    public class XrayReportUploader : DetUploader
    {
        public XrayReportUploader(HttpClient httpClient, IAppInfo appInfo, INetworkDetector detector) : base(httpClient,
            appInfo, detector, "Logs", "report")
        {
            // These checks run after the arguments have already been passed to the base
            // constructor.
            _ = httpClient ?? throw new ArgumentNullException(nameof (httpClient));
            _ = appInfo ?? throw new ArgumentNullException(nameof (appInfo));
            _ = detector ?? throw new ArgumentNullException(nameof (detector));
        }
    }
}
