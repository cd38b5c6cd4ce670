using System;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI;
using AmazonCloudDrive.Tests.UI;
using Xunit;

namespace AmazonCloudDrive.Tests.Shell
{
    // KillAppIfOsUnsupportedTask: the start checks the macOS version (the macOS stand-in plays 11.0)
    // against the Mac minimum of the app settings; below it, a confirmed warning quits the app.
    public class OsSupportTests
    {
        [Theory]
        [InlineData("10.10.0", false)]
        [InlineData("12.0", true)]
        public async Task AMacOlderThanTheMinimumIsWarnedAndQuits(string minimum, bool quits)
        {
            var settings = Fake<IAppSettings>.Create(f => { f.Values["MinimumSupportedMacVersion"] = minimum; f.Values["MinimumSupportedWindowsVersion"] = "99.0"; });
            var dialogs = Fake<IDialogService>.Create(f => f.Values["ShowWarning"] = Task.FromResult(true));
            var shutdown = new Shutdown();
            var environment = new Amazon.CloudDrive.Infrastructure.Environment(Fake<ILocalization>.Create(), Fake<IDomainProvider>.Create());

            await new KillAppIfOsUnsupportedTask(shutdown, dialogs, settings, environment).Run(StartupContext.Parse(new string[0]));

            Assert.Equal(new Version(11, 0, 0), environment.OSVersion);
            Assert.Equal(quits, shutdown.Quitted);
        }

        private sealed class Shutdown : IAppShutdown
        {
            public bool Quitted { get; private set; }
            public void Quit() => Quitted = true;
            public void Kill() { }
            public void Sleep() { }
        }
    }
}
