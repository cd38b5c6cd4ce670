using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.StartupTasks;
using Xunit;

namespace AmazonCloudDrive.Tests.Cloud
{
    /// <summary>
    /// The app's own container, built once as the program builds it (App.BootstrapDependencyInjection:
    /// every Config module, then the folders and the logger) with HOME moved to a temp folder, and
    /// signed in against the local server as the start does (stored tokens, the service check,
    /// then the customer's registration).
    /// </summary>
    public static class AppContainer
    {
        public const string Collection = "AppContainer";

        private static readonly object Lock = new object();
        private static Task _signedIn;

        // Kept: other tests may point App's statics at a container of their own.
        private static AutofacDependencyResolver _resolver;

        // The tests block pool threads while they wait on the app: enough threads that the app's own work isn't starved.
        static AppContainer() => System.Threading.ThreadPool.SetMinThreads(64, 64);

        public static T Resolve<T>() => (T)_resolver.GetService(typeof(T));

        public static Task SignInAsync(LocalServerFixture server)
        {
            lock (Lock)
            {
                if (_signedIn == null)
                {
                    var home = Path.Combine(Path.GetTempPath(), "clouddrive-home-" + Guid.NewGuid().ToString("N"));
                    // Made first: the app's folders are under the user's profile, which .NET names only once it exists.
                    Directory.CreateDirectory(home);
                    Environment.SetEnvironmentVariable("HOME", home);
                    AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { Directory.Delete(home, true); } catch (IOException) { } };
                    // App keeps what it resolved from the last container (other tests give it theirs).
                    foreach (var field in typeof(App).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.Name.StartsWith("_") && f.FieldType.IsInterface))
                    {
                        field.SetValue(null, null);
                    }

                    App.BootstrapDependencyInjection();
                    _resolver = App.DependencyLocator;
                    App.BootstrapDirectories();
                    App.BootstrapLogger();

                    _signedIn = SignInCoreAsync(server);
                }

                return _signedIn;
            }
        }

        /// <summary>
        /// Stops the started app when its collection ends, as AppShutdown.Quit does (its workers),
        /// and its timer: the collections after it run containers of their own, and a leftover
        /// tick or worker would reach App's statics once they are gone.
        /// </summary>
        public static void Stop()
        {
            lock (Lock)
            {
                if (_signedIn == null)
                {
                    return;
                }

                Resolve<IWorkersStateMachine>().StopAll().Wait();
                Resolve<TickTockTimer>().Dispose();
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

            await Resolve<IServiceDetector>().CheckAvailability();
            await Resolve<CustomerAutofacRegistrationTask>().Run(StartupContext.Parse(new string[0]));
        }
    }

    /// <summary>
    /// The tests on the app's own container point App's statics at it, as other tests do at
    /// theirs: they run alone, after the tests that run side by side, on a local server of their own.
    /// </summary>
    [CollectionDefinition(AppContainer.Collection, DisableParallelization = true)]
    public sealed class AppContainerCollection : ICollectionFixture<LocalServerFixture>, ICollectionFixture<AppContainerCollection.Stopper>
    {
        /// <summary>Stops the app's container once the collection's tests are done.</summary>
        public sealed class Stopper : IDisposable
        {
            public void Dispose() => AppContainer.Stop();
        }
    }
}
