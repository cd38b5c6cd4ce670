using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.MultipartUpload.Model;
using Newtonsoft.Json;
using Xunit;

namespace AmazonCloudDrive.Tests.Cloud
{
    [Collection(LocalServerFixture.Collection)]
    public class TransferTests
    {
        /// <summary>
        /// Keeps the scheme, host and path and drops the query and fragment. A null uri gives null,
        /// not an exception.
        /// </summary>
        private sealed class PlainRedactor : IUriRedactor
        {
            public string RedactUri(Uri uri) => uri?.GetLeftPart(UriPartial.Path);
        }

        private readonly LocalServerFixture _server;

        public TransferTests(LocalServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Each test builds and disposes its own client. The 10-second timeout makes a stuck local
        /// server fail the test instead of hanging it.
        /// </summary>
        private static AmazonHttpClient NewClient() =>
            new AmazonHttpClient(new AmazonDelegatingHandler<AmazonHttpMessageHandler>(new AmazonHttpMessageHandler(new PlainRedactor())))
            {
                Timeout = TimeSpan.FromSeconds(10)
            };

        private async Task<HttpRequestMessage> Request(HttpMethod method, string url)
        {
            // The token is asked of the fixture for every request, so each request carries
            // whatever token the fixture holds at that moment.
            var request = new HttpRequestMessage(method, url);
            request.Headers.Add("x-amz-access-token", await _server.GetTokenAsync());
            return request;
        }

        private async Task<Node> Upload(AmazonHttpClient client, string name, byte[] bytes)
        {
            // FileSize must equal the bytes actually sent. The query string is built from this
            // same object, so name, size and kind reach the server together.
            var metadata = new UploadRequest { Name = name, FileSize = bytes.Length, Kind = "FILE", Method = HttpMethod.Post };
            var request = await Request(metadata.Method, "https://content.drive.example/v2/upload" + metadata.ToUrlEncodedQuery());
            // Lowercase hex of the body's MD5, matching the bytes streamed just below.
            request.Headers.Add("x-amzn-file-md5", Convert.ToHexStringLower(MD5.HashData(bytes)));
            request.Content = new AmazonStreamContent(new MemoryStream(bytes), 4096, CancellationToken.None);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            using var response = await client.SendAsync(request, CancellationToken.None);
            // The body is passed as the assertion's message, so a failed upload shows the server's
            // reason.
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
            return JsonConvert.DeserializeObject<UploadResponseNode>(await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task SimpleUploadThenDownloadGiveBackTheContent()
        {
            using var client = NewClient();
            var bytes = Encoding.UTF8.GetBytes("hello from the desktop client");

            // "N" gives 32 hex digits with no dashes, so names never repeat across runs against
            // the shared server.
            var node = await Upload(client, "hello-" + Guid.NewGuid().ToString("N") + ".txt", bytes);
            using var download = await client.SendAsync(await Request(HttpMethod.Get, "https://content.drive.example/v2/download/signed/" + node.NodeId), CancellationToken.None);

            Assert.Equal(NodeKind.File, node.Kind);
            Assert.Equal(bytes.Length, node.ContentProperties.Size);
            Assert.Equal(bytes, await download.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task ChangeFeedListsAnUploadedNodeAndEnds()
        {
            using var client = NewClient();
            var node = await Upload(client, "changed-" + Guid.NewGuid().ToString("N") + ".txt", new byte[] { 1, 2, 3 });
            var request = await Request(HttpMethod.Post, "https://drive.example/drive/v1/changes");
            request.Content = new StringContent("{}", Encoding.UTF8, "application/json");

            using var response = await client.SendAsync(request, CancellationToken.None);
            using var reader = new GetChangesStreamReader(await response.Content.ReadAsStreamAsync());
            var pages = new System.Collections.Generic.List<GetChangesResponse>();
            // The feed is a stream of JSON documents one after another. Each GetJsonTextReader
            // call reads exactly one, until the stream ends.
            while (!reader.EndOfStream)
            {
                pages.Add(new JsonSerializer().Deserialize<GetChangesResponse>(reader.GetJsonTextReader()));
            }

            Assert.True(pages.Last().End);
            // A page may carry no nodes at all, so a null list counts as empty.
            Assert.Contains(pages.SelectMany(p => p.Nodes ?? new()), n => (string)n["id"] == node.NodeId);
            Assert.All(pages, p => Assert.True(p.IsSuccessStatusCode));
        }

        [Fact]
        public void ChangeFeedReaderSplitsDocumentsEvenWithBracesInStrings()
        {
            // The first document's name holds "}{" and an escaped quote. A splitter that counted
            // braces without tracking strings would cut it short, which is why the name must come
            // back as a}{b".
            var feed = "{\"checkpoint\":\"1\",\"nodes\":[{\"name\":\"a}{b\\\"\"}]}\n{\"end\":true}\n";
            using var reader = new GetChangesStreamReader(new MemoryStream(Encoding.UTF8.GetBytes(feed)));

            var first = new JsonSerializer().Deserialize<GetChangesResponse>(reader.GetJsonTextReader());
            var second = new JsonSerializer().Deserialize<GetChangesResponse>(reader.GetJsonTextReader());

            Assert.Equal("a}{b\"", (string)first.Nodes[0]["name"]);
            Assert.True(second.End);
            Assert.True(reader.EndOfStream);
        }

        [Fact]
        public void MultipartStatusesAreReadFromTheirWireNames()
        {
            Assert.True(MultipartUploadStatusParser.TryParse("UPLOAD_COMPLETING", out var completing));
            Assert.Equal(MultipartUploadStatus.Completing, completing);
            // Only the wire name parses, not the enum member's name. Null gives false rather than
            // throwing.
            Assert.False(MultipartUploadStatusParser.TryParse("Completing", out _));
            Assert.False(MultipartUploadStatusParser.TryParse(null, out _));
        }
    }
}
