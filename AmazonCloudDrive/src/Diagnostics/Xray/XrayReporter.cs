/*
 * Builds and uploads one JSON diagnostics report. GenerateReport asks every registered report
 * source for its data, waits for all of it, and places the results in a payload array beside a
 * header. The header is created once per reporter instance, so its random id stays the same across
 * every generation, while the timestamp is refreshed each time. Report sources such as
 * WorkersStateReport use the static serializer and the contract resolver below to turn objects
 * into JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.Diagnostics.Spectator.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Foundation;
using Newtonsoft.Json.Serialization;

namespace Amazon.CloudDrive.Diagnostics.Xray
{
    public class XrayReporter : IXrayReporter
    {
        private const string DefaultReportName = "DesktopReport.json";

        private readonly IAppInfo _appInfo;
        private readonly IEnumerable<IXrayReport> _reports;
        private readonly XrayReportUploader _reportUploader;
        private readonly ISet<Task<IEnumerable<JObject>>> _reportGenerationTasks;

        private JObject _header;

        public XrayReporter(
            IAppInfo appInfo,
            IEnumerable<IXrayReport> reports,
            XrayReportUploader reportUploader)
        {
            _appInfo = appInfo ?? throw new ArgumentNullException(nameof(appInfo));
            _reports = reports ?? throw new ArgumentNullException(nameof(reports));
            _reportUploader = reportUploader ?? throw new ArgumentNullException(nameof(reportUploader));

            _reportGenerationTasks = new HashSet<Task<IEnumerable<JObject>>>();

            InitHeader();
        }

        public string Version => "1.1.0";

        private void InitHeader()
        {
            _header = new JObject
            {
                ["Version".ToLower()] = Version,
                ["eventName"] = "snp.xray",
                ["domain"] = "com.amazon.photos",
                ["source"] = "app.desktop",
                ["id"] = System.Guid.NewGuid(),
                ["marketPlaceId"] = App.Environment.DomainProvider.GetMarketplaceId(),
                ["userId"] = _appInfo.DeviceSerialId,
                ["product"] = "photos.core"
            };
        }

        public async Task<bool> GenerateReport()
        {
            _reportGenerationTasks.Clear();

            var finalReport = new JObject();
            var payload = new JArray();

            // Only exceptions thrown synchronously by CreateReportData become error entries, keyed
            // by the report's ToString and holding the exception message. A task that faults later
            // makes the await below throw, so GenerateReport fails without uploading.
            foreach (var report in _reports)
                try
                {
                    var reportGenerationTask = report.CreateReportData();
                    _reportGenerationTasks.Add(reportGenerationTask);
                }
                catch (Exception ex)
                {
                    // Creates an error entry to this xray report task.
                    var errorJson = new JObject
                    {
                        [report.ToString()] = ex.Message
                    };
                    _reportGenerationTasks.Add(Task.FromResult(errorJson.FromSingle()));
                }

            await Task.WhenAll(_reportGenerationTasks).ConfigureAwait(false);

            // Each result is a sequence, and JArray.Add spreads a sequence into separate elements,
            // so the payload holds the sources' objects side by side rather than as nested arrays.
            // Their order follows the set's enumeration, which need not match the order of the
            // sources.
            foreach (var task in _reportGenerationTasks) payload.Add(task.Result);
            // An empty payload, from no sources or only empty results, skips the upload and
            // returns false.
            if (payload.Any())
            {
                _header["timestamp"] = DateTimeOffset.UtcNow.ToString();
                finalReport.Add("header", _header);
                finalReport.Add("payload".ToLower(), payload);

                await _reportUploader.Upload(DefaultReportName, finalReport.ToString()).ConfigureAwait(false);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes camelCase names, leaves out nulls and default values, and skips reference loops
        /// instead of failing on cyclic object graphs.
        /// </summary>
        public static JsonSerializer DefaultJsonSerializer = new JsonSerializer
        {
            ContractResolver = new XrayContractResolver(),
            DefaultValueHandling = DefaultValueHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };
    }

    public class XrayContractResolver : CamelCasePropertyNamesContractResolver
    {
        protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            // Properties declared on NSObject itself are dropped, so members inherited from
            // NSObject stay out of reports; properties declared by subclasses are kept.
            if (property.DeclaringType.IsEquivalentTo(typeof(NSObject)))
            {
                property.ShouldSerialize = (i) => false;
                property.Ignored = true;
            }

            return property;
        }
    }
}
