using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Diagnostics.Xray
{
    /// <summary>
    /// Produces one report entry: which app build and device the report comes from.
    /// </summary>
    public sealed class AppMetadataReport : IXrayReport
    {
        private readonly IAppInfo _appInfo;

        public AppMetadataReport(IAppInfo appInfo)
        {
            _appInfo = appInfo ?? throw new ArgumentNullException(nameof(appInfo));
        }

        public Task<IEnumerable<JObject>> CreateReportData()
        {
            // snippetName tells this entry apart in the combined report. A null value is written
            // as JSON null.
            var report = new JObject
            {
                ["snippetName"] = "appMetadata",
                ["packageName"] = _appInfo.PackageName,
                ["version"] = _appInfo.Version,
                ["assemblyVersion"] = _appInfo.AssemblyVersion,
                ["commitId"] = _appInfo.CommitId,
                ["deviceTypeId"] = _appInfo.DeviceTypeId,
                ["deviceSerialId"] = _appInfo.DeviceSerialId
            };

            // The interface wants a sequence; this report has exactly one entry.
            return Task.FromResult<IEnumerable<JObject>>(report.FromSingle());
        }
    }
}
