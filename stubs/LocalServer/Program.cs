// Stands in for every outside host the app calls: the cloud store REST service (*drive.example),
// the settings, kill-switch, service-status, update, release-notes, notifications,
// feedback-campaign and outage servers (documents from DATA/docs/HOST/PATH), telemetry, logs and
// crash uploads (written to DATA/received/HOST/PATH), the experiment service (weblab-*.example,
// DATA/weblab/assignments.json) and sign-in (www.*/ap/signin, POST /auth/token, api.*/user/profile,
// api.*/ap/exchangetoken/cookies, api.*/auth/deregister, api.*/auth/create/codepair).
// A request for https://HOST/PATH arrives as /HOST/PATH (CLOUDDRIVE_LOCAL_SERVER convention).
// Start: dotnet run --project stubs/LocalServer -- --data DIR --port 5080
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace LocalServer
{
    /// <summary>A running server: its base URL and data folder; Dispose stops it.</summary>
    public sealed class RunningServer : IDisposable
    {
        private readonly WebApplication _app;

        internal RunningServer(WebApplication app, string baseUrl, string dataDir)
        {
            _app = app;
            BaseUrl = baseUrl;
            DataDir = dataDir;
        }

        public string BaseUrl { get; }
        public string DataDir { get; }

        public Task WaitForShutdown() => _app.WaitForShutdownAsync();

        public void Dispose()
        {
            _app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)_app).Dispose();
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string data = "local-server-data";
            int port = 5080;
            for(int i = 0; i + 1 < args.Length; i++)
            {
                if(args[i] == "--data") data = args[i + 1];
                if(args[i] == "--port") port = int.Parse(args[i + 1]);
            }
            using var server = Start(data, port);
            Console.WriteLine($"Local server on {server.BaseUrl}, data in {server.DataDir}");
            server.WaitForShutdown().GetAwaiter().GetResult();
        }

        /// <summary>Starts the server on 127.0.0.1:port (0: a free port) over the data folder.</summary>
        public static RunningServer Start(string dataDir, int port)
        {
            dataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(dataDir);
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseKestrel(o =>
            {
                o.Limits.MaxRequestBodySize = null;
                o.Listen(IPAddress.Loopback, port);
            });
            var app = builder.Build();

            // /HOST/PATH becomes /SERVICE/PATH; the host is kept for the handlers.
            app.Use(async (ctx, next) =>
            {
                var parts = (ctx.Request.Path.Value ?? "/").TrimStart('/').Split('/', 2);
                var host = parts[0].ToLowerInvariant().Split(':')[0];
                var rest = parts.Length > 1 ? parts[1] : "";
                var service = ServiceOf(host);
                if(service == "cloud")
                {
                    rest = CloudApi.Normalize(rest);
                }
                ctx.Items["host"] = host;
                ctx.Request.Path = "/" + service + "/" + rest;
                await next();
            });
            app.UseRouting();

            var tokens = new Tokens(dataDir);
            Others.Map(app, dataDir, tokens);
            CloudApi.Map(app, new CloudStore(dataDir), tokens);

            app.StartAsync().GetAwaiter().GetResult();
            var url = app.Urls.First().Replace("[::1]", "127.0.0.1").TrimEnd('/');
            return new RunningServer(app, url, dataDir);
        }

        /// <summary>Which stand-in answers a host: the names are the app's own.</summary>
        private static string ServiceOf(string host)
        {
            if(host == "auth" || host.StartsWith("www.") || host.StartsWith("api.") || host.EndsWith(".auth"))
                return "auth";
            if(host.EndsWith("drive.example"))
                return "cloud";
            if(host.StartsWith("weblab"))
                return "weblab";
            return "docs";
        }
    }
}
