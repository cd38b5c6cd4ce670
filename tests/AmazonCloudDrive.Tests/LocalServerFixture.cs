using System;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace AmazonCloudDrive.Tests
{
    /// <summary>
    /// The local server (stubs/LocalServer) started in-process on 127.0.0.1, a free port and a
    /// fresh temp data folder, with CLOUDDRIVE_LOCAL_SERVER pointing at it for the app's code (.NET's and the C environment).
    /// Use it through the collection: [Collection(LocalServerFixture.Collection)] on the test
    /// class and a LocalServerFixture constructor parameter. Documents the server answers go
    /// under DataDir/docs/HOST/PATH, uploads it received under DataDir/received/HOST/PATH.
    /// </summary>
    public sealed class LocalServerFixture : IDisposable
    {
        public const string Collection = "LocalServer";

        private readonly LocalServer.RunningServer _server;

        // Native stand-ins (stubs/WeblabNative) read the C environment, which
        // Environment.SetEnvironmentVariable leaves as it is.
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        [DllImport("libc")]
        private static extern int unsetenv(string name);

        public LocalServerFixture()
        {
            var dataDir = Path.Combine(Path.GetTempPath(), "clouddrive-local-server-" + Guid.NewGuid().ToString("N"));
            _server = LocalServer.Program.Start(dataDir, 0);
            Environment.SetEnvironmentVariable("CLOUDDRIVE_LOCAL_SERVER", BaseUrl);
            setenv("CLOUDDRIVE_LOCAL_SERVER", BaseUrl, 1);
        }

        /// <summary>e.g. http://127.0.0.1:41234 (no trailing slash).</summary>
        public string BaseUrl => _server.BaseUrl;

        public string DataDir => _server.DataDir;

        /// <summary>A fresh access token from the sign-in stand-in (POST /auth/token).</summary>
        public async Task<string> GetTokenAsync()
        {
            using var client = new HttpClient();
            using var response = await client.PostAsync(BaseUrl + "/auth/token", new StringContent(""));
            using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            return json.RootElement.GetProperty("access_token").GetString();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("CLOUDDRIVE_LOCAL_SERVER", null);
            unsetenv("CLOUDDRIVE_LOCAL_SERVER");
            _server.Dispose();
            Directory.Delete(DataDir, true);
        }
    }

    [CollectionDefinition(LocalServerFixture.Collection)]
    public sealed class LocalServerCollection : ICollectionFixture<LocalServerFixture>
    {
    }
}
