/*
 * Exercises the signed-in customer's jobs (feedback menu, outage banner, token renewal, language
 * fallback, notifications, remote settings) through the app's container after
 * AppContainer.SignInAsync against the local server fixture. Documents are written into the
 * server's data folder with Serve, workers are started and stopped around each check, and results
 * are polled through WaitUntil because they arrive asynchronously. Shared state such as served
 * documents, popup notifications, saved settings or the language is put back in finally blocks so
 * the rest of the collection finds it unchanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.MenuBar;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay;
using Amazon.CloudDrive.Services.Settings;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.LseBanner;
using Amazon.CloudDrive.UI.StatusPopup;
using Amazon.Minerva.Api;
using AmazonCloudDrive.Tests.Cloud;
using AppKit;
using Autofac;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AmazonCloudDrive.Tests.Shell
{
    // The signed-in customer's jobs through the app's own container, against the local server.
    [Collection(AppContainer.Collection)]
    public class SignedInJobTests
    {
        private readonly LocalServerFixture _server;

        public SignedInJobTests(LocalServerFixture server) => _server = server;

        /// <summary>
        /// Polls the condition for up to 5 seconds and fails the test if it never becomes true.
        /// </summary>
        private static void WaitUntil(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(5)));

        /// <summary>
        /// Returns the file's path so a test can rewrite or delete the document later.
        /// </summary>
        private string Serve(string hostAndPath, string content)
        {
            var file = Path.Combine(_server.DataDir, "docs", hostAndPath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            return file;
        }

        [Fact]
        public async Task SendFeedbackOpensTheFeedbackPageOfTheCustomersRegion()
        {
            await AppContainer.SignInAsync(_server);
            var links = new ConcurrentQueue<LaunchCloudDriveLinkIntent>();
            // Subscribed before the menu is built and used, so the intent cannot be missed.
            using var _ = AppContainer.Resolve<IObservable<ICloudDriveEvent>>().OfType<LaunchCloudDriveLinkIntent>().Subscribe(links.Enqueue);
            AppContainer.Resolve<MenuBarController>().Initialize();

            // Searches every submenu of the main menu for the localized send-feedback title; First
            // throws if no item carries it.
            NSApplication.SharedApplication.MainMenu.Items.SelectMany(i => i.Submenu?.Items ?? new NSMenuItem[0])
                .First(i => i.Title == Strings.clouddrive_desktop_contextmenu_support_sendfeedback).PerformAction();

            WaitUntil(() => !links.IsEmpty);
            // The feedback host of the signed-in customer's region is expected, here the NA one.
            Assert.StartsWith("https://feedback-na.example" + CloudDriveLink.SendFeedbackUrlPath, links.Single().Link.UrlPath);
        }

        [Fact]
        public async Task AnOutageOfTheCustomersRegionShowsTheBanner()
        {
            await AppContainer.SignInAsync(_server);
            var worker = AppContainer.Resolve<OutageSettingsWorker>();
            var banner = AppContainer.Resolve<LseBannerViewModel>();
            var document = Serve("settings-cdn.example/config/outage-settings.config", @"{ ""outages"": { ""regions"": [ ""NA"" ] } }");
            try
            {
                await worker.Start();
                WaitUntil(() => banner.ShouldShowLseBanner);
            }
            finally
            {
                // An empty region list and one more start clear the banner for later tests before
                // the worker stops and the document is removed.
                File.WriteAllText(document, @"{ ""outages"": { ""regions"": [] } }");
                await worker.Start();
                await worker.Stop();
                File.Delete(document);
            }
        }

        [Fact]
        public async Task ANormalTokenRefreshLeavesTheRefreshTokenFileAlone()
        {
            await AppContainer.SignInAsync(_server);
            var worker = AppContainer.Resolve<AccessTokenWorker>();
            var file = Path.Combine(App.Info.LocalStoragePath, "amzp-rt");
            // Taken before the worker runs, so any write during renewal would change the time
            // compared below.
            var written = File.GetLastWriteTimeUtc(file);
            await worker.Start();
            try
            {
                Assert.True((await AppContainer.Resolve<IAuthService>().RenewAccessTokenAsync()).HasValue);
            }
            finally
            {
                await worker.Stop();
            }

            Assert.Equal(written, File.GetLastWriteTimeUtc(file));
        }

        [Fact]
        public async Task AStartWhoseAccessTokenRanOutSignsInAsFastAsOneWithAFreshToken()
        {
            await AppContainer.SignInAsync(_server);
            var tokens = AppContainer.Resolve<ITokenProvider>();
            // An access token that expired an hour ago, kept with the stored refresh token so
            // renewal can still succeed.
            tokens.StoreTokens(new AmazonAccessToken("ran-out", DateTimeOffset.Now.AddHours(-1)), tokens.GetRefreshToken());
            // A metric left by the last run, for the metrics client to send.
            AppContainer.Resolve<IHealthMetricService>().AddHealthMetric(HealthMetrics.Session.Ping, 1, new Dictionary<Enum, object>());

            // The next start's own services, in its order: the metrics client (App.BootstrapLogger), the first startup tasks, the service check, the login's renewal.
            var start = AppContainer.Resolve<ILifetimeScope>().BeginLifetimeScope(b => b.RegisterAssemblyModules(typeof(App).Assembly));
            // A child scope that registers every app module again gives fresh instances, as a new
            // start would; the one-second delay lets the metrics client begin before the service
            // check.
            start.Resolve<IAmazonMinerva>();
            await Task.Delay(TimeSpan.FromSeconds(1));
            await start.Resolve<IServiceDetector>().CheckAvailability();
            var renewal = start.Resolve<IAuthService>().RenewAccessTokenAsync();

            // The renewal must finish within 10 seconds and produce a token that has not expired.
            Assert.True(renewal.Wait(TimeSpan.FromSeconds(10)) && !renewal.Result.IsExpired);
        }

        [Fact]
        public void ASupportedLanguageWhoseTableIsNotShippedShowsTheEnglishText()
        {
            var english = Strings.clouddrive_desktop_about_close;
            // German is requested, and the text is expected to stay English; finally restarts with
            // no arguments so later tests get the default language.
            App.BootstrapStartup(StartupContext.Parse(new[] { "--lang=de" }));
            try
            {
                Assert.Equal(english, Strings.clouddrive_desktop_about_close);
            }
            finally
            {
                App.BootstrapStartup(StartupContext.Parse(new string[0]));
            }
        }

        [Fact]
        public async Task ANotificationsDocumentShowsItsNoticeInTheStatusPopup()
        {
            await AppContainer.SignInAsync(_server);
            var id = Guid.NewGuid();
            // The notice expires an hour from now, so it is still current when the worker reads
            // it.
            var document = Serve("notifications.example/photoapp/v1/desktop/notifications", @"{ ""thisDay"": { ""id"": """ + id + @""", ""expiration"": """
                + DateTimeOffset.Now.AddHours(1).ToString("o") + @""", ""isNew"": true, ""day"": 14, ""month"": 12, ""startYear"": 2015, ""endYear"": 2025,
                ""photoMetadatas"": [ { ""nodeId"": ""n1"", ""ownerId"": ""o1"", ""year"": 2015 } ] } }");
            var popup = AppContainer.Resolve<StatusPopupViewModel>();
            var worker = AppContainer.Resolve<NotificationsWorker>();
            try
            {
                await worker.Start();
                WaitUntil(() => popup.Notifications.Any(n => n.Id == id && n is ThisDayNotification));
            }
            finally
            {
                await worker.Stop();
                File.Delete(document);
                // Elapses the This Day notifications so the popup in later tests holds none of
                // this test's notices.
                AppContainer.Resolve<IPopupNotificationCenter>().ElapseTypes(NotificationType.ThisDay);
            }
        }

        [Fact]
        public async Task ASettingChangedOnTheServerIsPickedUpWhenTheStartDownloadedTheSavedOnes()
        {
            await AppContainer.SignInAsync(_server);
            var settings = AppContainer.Resolve<IAppSettings>();
            var file = Path.Combine(App.Info.LocalStoragePath, "app-settings.json");
            // The saved file as it was, or an empty object if there was none, written back in
            // finally.
            var before = File.Exists(file) ? File.ReadAllText(file) : "{}";
            const string served = @"{ ""SettingsRefreshTimeInSeconds"": 1, ""MaxAttemptsPerRetry"": 4 }";
            var document = Serve("settings.example/config/all.config", served);
            // Saved by a former run as the worker saves them: this start downloads them unchanged.
            File.WriteAllText(file, JObject.Parse(served).ToString(), Encoding.UTF8);
            // The settings pick up the file written above before the worker starts, so the later
            // change to 5 can only come from the server.
            WaitUntil(() => settings.MaxAttemptsPerRetry == 4);
            var worker = AppContainer.Resolve<AppSettingsWorker>();
            try
            {
                await worker.Start();
                Serve("settings.example/config/all.config", served.Replace("4", "5"));
                WaitUntil(() => settings.MaxAttemptsPerRetry == 5);
            }
            finally
            {
                await worker.Stop();
                File.Delete(document);
                File.WriteAllText(file, before);
                // Waits until the restored file is read again and the served value 5 is gone.
                WaitUntil(() => settings.MaxAttemptsPerRetry != 5);
            }
        }
    }
}
