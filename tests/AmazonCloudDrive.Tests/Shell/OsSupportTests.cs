using System;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI;
using AmazonCloudDrive.Tests.UI;
using Xunit;

namespace AmazonCloudDrive.Tests.Shell
{
    // KillAppIfOsUnsupportedTask: the start checks the macOS version (the macOS stand-in plays 11.0)
    // against the Mac minimum of the app settings; below it, the warning answered OK quits the app.
    public class OsSupportTests
    {
        [Theory]
        [InlineData("10.10.0", false)]
        [InlineData("12.0", true)]
        public async Task AMacOlderThanTheMinimumIsWarnedAndQuits(string minimum, bool quits)
        {
            var settings = Fake<IAppSettings>.Create(f => { f.Values["MinimumSupportedMacVersion"] = minimum; f.Values["MinimumSupportedWindowsVersion"] = "99.0"; });
            var shutdown = new Shutdown();
            var environment = new Amazon.CloudDrive.Infrastructure.Environment(Fake<ILocalization>.Create(), Fake<IDomainProvider>.Create());

            var run = Task.Run(() => new KillAppIfOsUnsupportedTask(shutdown, new DialogService(), settings, environment).Run(StartupContext.Parse(new string[0])));
            if (quits)
            {
                // The warning's only button, OK: AppKit's first button answer.
                User.Answer(1000);
            }

            await run;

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
