/*
 * Declares a DetUploader subclass whose constructor forwards the client, app info and network
 * detector to the base with two fixed values, then rejects nulls.
 */
using System;
using System.Net.Http;
using System.Diagnostics.CodeAnalysis;
using Amazon.Auth.Map;
using IAppInfo = Amazon.CloudDrive.IAppInfo;
using Amazon.CloudDrive;

namespace Amazon.Diagnostics.Spectator.Shared
{
    [ExcludeFromCodeCoverage]
    public class LogUploader : DetUploader
    {
        /// <summary>
        /// Passes "Logs" and "log" to DetUploader and adds no behaviour of its own.
        /// </summary>
        public LogUploader(HttpClient httpClient, IAppInfo appInfo, INetworkDetector detector) : base(httpClient,
            appInfo, detector, "Logs", "log")
        {
            // These checks run after the base constructor, so DetUploader receives a null argument
            // before ArgumentNullException can be thrown here.
            _ = httpClient ?? throw new ArgumentNullException(nameof (httpClient));
            _ = appInfo ?? throw new ArgumentNullException(nameof (appInfo));
            _ = detector ?? throw new ArgumentNullException(nameof (detector));
        }
    }
}
