using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive;

using Amazon.CloudDrive.Services;
using Amazon.Auth.Map.Services.Panda;
using AmazonCloudDrive.Tests.Diagnostics;

namespace AmazonCloudDrive.Tests.Cloud
{
    /// <summary>
    /// The app's own container, built once as the program builds it (App.BootstrapDependencyInjection:
    /// every Config module), with HOME moved to a temp folder so the app's folders land there, its log files, and
    /// signed in against the local server as the start does (stored tokens, the customer's
    /// registration, the service check).
    /// </summary>
    public static class AppContainer
    {
        private static readonly object Lock = new object();
        private static Task _signedIn;

        /// <summary>The health metrics recorded while the module registering the real ones is not built.</summary>
        public static IHealthMetricService HealthMetrics { get; private set; }

        // Kept: other tests may point App's statics at a container of their own.
        private static AutofacDependencyResolver _resolver;

        public static T Resolve<T>() => (T)_resolver.GetService(typeof(T));

        public static Task SignInAsync(LocalServerFixture server)
        {
            lock (Lock)
            {
                if (_signedIn == null)
                {
                    Environment.SetEnvironmentVariable("HOME", Path.Combine(Path.GetTempPath(), "clouddrive-home-" + Guid.NewGuid().ToString("N")));
                    App.BootstrapDependencyInjection();
                    _resolver = App.DependencyLocator;
                    if (typeof(App).Assembly.GetType("Amazon.CloudDrive.Config.ServicesModule") == null)
                    {
                        HealthMetrics = Fake<IHealthMetricService>.Of();
                        _resolver.Register(() => HealthMetrics, typeof(IHealthMetricService));
                    }
                    App.BootstrapDirectories();
                    App.BootstrapLogger();

                    _signedIn = SignInCoreAsync(server);
                }

                return _signedIn;
            }
        }

        private static async Task SignInCoreAsync(LocalServerFixture server)
        {
            using var client = new HttpClient();
            using var response = await client.PostAsync(server.BaseUrl + "/auth/token",
                new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = "customer@example.com" }));
            using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            var accessToken = new AmazonAccessToken(json.RootElement.GetProperty("access_token").GetString(), DateTimeOffset.Now.AddHours(1));
            Resolve<ITokenProvider>().StoreTokens(accessToken, new AmazonRefreshToken(json.RootElement.GetProperty("refresh_token").GetString()));

            // What CustomerAutofacRegistrationTask does, before anything resolves a Mutable of the
            // customer's settings: the container answers a service asked before its run-time
            // registration as absent for good.
            var profile = await Resolve<PandaService>().GetUserProfileAsync(accessToken);
            profile.RegisterCustomerAndCustomerSettingsWithAutoFac();
            await Resolve<Amazon.CloudDrive.IServiceDetector>().CheckAvailability();
        }
    }
}
