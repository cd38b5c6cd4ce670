// Stand-in for the maker's metrics client Amazon.Minerva (not to be had): keeps recorded events in a file of its log folder and uploads them as JSON
// to $CLOUDDRIVE_LOCAL_SERVER/minerva/upload (every 100 events, a minute after start when asked, and at shutdown). Without the server they stay on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.Minerva.Api
{
    internal class AmazonMinerva : IAmazonMinerva
    {
        private const int UploadBatchSize = 100;
        // The initial upload runs off the app's start: the app builds the client in App.Init, before its service check, and
        // a token renewed for an upload then would wait out the sign-in's longest back-off, holding the start's own renewal.
        private static readonly TimeSpan InitialUploadDelay = TimeSpan.FromMinutes(1);
        private static readonly HttpClient Client = new HttpClient();
        private readonly AmazonMinervaBuilder _settings;
        private readonly string _pendingFile;
        private readonly object _lock = new object();
        private readonly SemaphoreSlim _uploading = new SemaphoreSlim(1, 1);
        private int _pendingCount;

        public AmazonMinerva(AmazonMinervaBuilder settings)
        {
            _settings = settings;
            var folder = settings.LogFilesDirectory ?? Path.Combine(Path.GetTempPath(), "minerva");
            Directory.CreateDirectory(folder);
            _pendingFile = Path.Combine(folder, "pending-events.jsonl");
            if (settings.RunInitialUpload)
                Task.Delay(InitialUploadDelay).ContinueWith(_ => Upload(CancellationToken.None));
        }

        public void Record(MetricEvent metricEvent)
        {
            if (_settings.ChildProfileVerifier?.IsChildProfile() == true || _settings.UserControlVerifier?.IsUsageCollectionEnabled() == false)
                return;

            bool full;
            lock (_lock)
            {
                // The folder goes with the customer's data at sign-out: made again for the next event.
                Directory.CreateDirectory(Path.GetDirectoryName(_pendingFile));
                File.AppendAllText(_pendingFile, JsonConvert.SerializeObject(metricEvent) + "\n");
                full = ++_pendingCount >= UploadBatchSize;
            }

            if (full)
                Task.Run(() => Upload(CancellationToken.None));
        }

        public void ShutdownWithUpload(CancellationToken cancellationToken) => Upload(cancellationToken).GetAwaiter().GetResult();

        // One upload at a time: a shutdown's upload waits for one under way, which may hold the last events.
        private async Task Upload(CancellationToken cancellationToken)
        {
            await _uploading.WaitAsync(cancellationToken).ConfigureAwait(false);
            try { await SendPending(cancellationToken).ConfigureAwait(false); }
            finally { _uploading.Release(); }
        }

        private async Task SendPending(CancellationToken cancellationToken)
        {
            var server = Environment.GetEnvironmentVariable("CLOUDDRIVE_LOCAL_SERVER");
            if (string.IsNullOrEmpty(server))
                return;

            string[] lines;
            lock (_lock)
            {
                if (!File.Exists(_pendingFile))
                    return;
                lines = File.ReadAllLines(_pendingFile);
                File.Delete(_pendingFile);
                _pendingCount = 0;
            }

            var events = lines.Where(l => l.Length > 0).ToList();
            if (events.Count == 0)
                return;

            var body = new JObject
            {
                ["region"] = _settings.Region,
                ["buildType"] = _settings.BuildType,
                ["deviceType"] = _settings.DeviceType,
                ["softwareVersion"] = _settings.SoftwareVersion,
                ["deviceId"] = _settings.DeviceId,
                ["customerId"] = _settings.CustomerIdProvider?.GetNonAnonymousCustomerId(),
                ["events"] = new JArray(events.Select(JObject.Parse)),
            };
            using var request = new HttpRequestMessage(HttpMethod.Post, server.TrimEnd('/') + "/minerva/upload")
            {
                Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json"),
            };
            var token = _settings.OAuthProvider?.GetAccessToken();
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            try
            {
                using var response = await Client.SendAsync(request, cancellationToken).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
            }
            catch (Exception)
            {
                // Not sent: keep the events for the next upload.
                lock (_lock)
                {
                    File.AppendAllLines(_pendingFile, events);
                    _pendingCount += events.Count;
                }
            }
        }
    }
}
