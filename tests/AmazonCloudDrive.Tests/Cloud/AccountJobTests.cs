using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Workers;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services.Upsell;
using Amazon.CloudDrive.StartupTasks;
using Xunit;

namespace AmazonCloudDrive.Tests.Cloud
{
    // The account jobs through the app's own container, signed in against the local server.
    [Collection(AppContainer.Collection)]
    public class AccountJobTests
    {
        private readonly LocalServerFixture _server;

        public AccountJobTests(LocalServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task QuotaRefreshRaisesNearAndOverQuotaNotices()
        {
            await AppContainer.SignInAsync(_server);
            var worker = AppContainer.Resolve<CloudDriveAccountRefreshWorker>();
            var account = AppContainer.Resolve<IAccountInfo>();
            var notices = AppContainer.Resolve<IPopupNotificationCenter>();
            await CloudJobTests.UploadAsync(AppContainer.Resolve<ICloudDriveService>(), "quota-" + Guid.NewGuid().ToString("N") + ".bin", new byte[100]);
            var settings = Path.Combine(_server.DataDir, "settings.json");
            Task Refresh() => RefreshAsync(worker);

            try
            {
                await Refresh();
                var used = account.UsedQuota;
                Assert.True(used >= 100);
                Assert.NotNull(((AccountInfo)account).LastUsageInfoCalculated);

                File.WriteAllText(settings, "{\"quota\": " + (used + used / 20) + "}");
                await Refresh();
                Assert.True(account.IsNearQuota);
                Assert.Contains(notices.Notifications, n => n.Type == NotificationType.NearQuota);

                File.WriteAllText(settings, "{\"quota\": " + used + "}");
                await Refresh();
                Assert.True(account.IsOverQuota);
                Assert.Contains(notices.Notifications, n => n.Type == NotificationType.OverQuota);
                Assert.DoesNotContain(notices.Notifications, n => n.Type == NotificationType.NearQuota);
            }
            finally
            {
                File.Delete(settings);
            }
        }

        [Fact]
        public async Task OverQuotaTheAccountShowsItsRealUsage()
        {
            await AppContainer.SignInAsync(_server);
            var worker = AppContainer.Resolve<CloudDriveAccountRefreshWorker>();
            var account = AppContainer.Resolve<IAccountInfo>();
            await CloudJobTests.UploadAsync(AppContainer.Resolve<ICloudDriveService>(), "over-" + Guid.NewGuid().ToString("N") + ".bin", new byte[100]);
            var settings = Path.Combine(_server.DataDir, "settings.json");
            await RefreshAsync(worker);
            var used = account.UsedQuota;
            try
            {
                File.WriteAllText(settings, "{\"quota\": " + used / 2 + "}");
                await RefreshAsync(worker);
                Assert.Equal((used / 2, used), (account.Quota, account.UsedQuota));
            }
            finally
            {
                File.Delete(settings);
            }
        }

        /// <summary>Refreshes the account, again while the worker's own refresh is in flight (a manual update is refused then).</summary>
        private static async Task RefreshAsync(CloudDriveAccountRefreshWorker worker)
        {
            for (var i = 0; i < 50 && !await worker.UpdateAccountInfo(); i++)
            {
                await Task.Delay(100);
            }
        }

        [Fact]
        public async Task UpsellIsOfferedOnlyOnceTheAccountHasTheFeature()
        {
            await AppContainer.SignInAsync(_server);
            var worker = AppContainer.Resolve<CloudDriveAccountRefreshWorker>();
            var settings = AppContainer.Resolve<ICustomerSettings>();
            var upsell = AppContainer.Resolve<IUpsellAvailabilityService>();
            async Task<bool> OfferedWhenTheServerSays(string state)
            {
                File.WriteAllText(Path.Combine(_server.DataDir, "cloud", "features.json"), "{\"features\":[{\"name\":\"upsell\",\"state\":\"" + state + "\"}]}");
                await worker.Start();
                for (var i = 0; i < 50 && !(settings.AccountFeatures.TryGetValue(AccountFeatureName.Upsell, out var now) && now.ToString().ToLowerInvariant() == state); i++)
                {
                    await Task.Delay(100);
                }

                await worker.Stop();
                return upsell.ShouldDisplayUpsellWindow();
            }

            Assert.False(await OfferedWhenTheServerSays("disabled"));
            Assert.True(await OfferedWhenTheServerSays("enabled"));
        }

        [Fact]
        public async Task DeviceIsRegisteredAsASourceOfTheAccount()
        {
            await AppContainer.SignInAsync(_server);
            var settings = AppContainer.Resolve<ICustomerSettings>();
            var serial = AppContainer.Resolve<IAppInfo>().DeviceSerialId;

            await AppContainer.Resolve<CustomerDeviceRegistrationTask>().Run(StartupContext.Parse(new string[0]));

            Assert.Equal(new Guid(MD5.HashData(Encoding.UTF8.GetBytes(serial))).ToString(), settings.DeviceSourceId);
        }
    }
}
