/*
 * Feeds argument arrays straight to StartupContext.Parse and checks the flags it returns, with no
 * container and no state shared between tests.
 */
using Amazon.CloudDrive;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.StartupTasks;
using Serilog.Events;
using Xunit;

namespace AmazonCloudDrive.Tests.Shell
{
    // The start flags as AppDelegate.DidFinishLaunching parses them from the process arguments.
    public class StartupContextTests
    {
        [Fact]
        public void VersionUploadAndWeblabFlagsAreRead()
        {
            // A weblab argument takes the NAME:TREATMENT form; the one without a colon adds no
            // override.
            var context = StartupContext.Parse(new[] { "--version", "--upload=/tmp/pictures", "--weblab=SOME_WEBLAB:T1", "--weblab=NO_TREATMENT", "--lang=de" });

            Assert.True(context.ShowVersion);
            Assert.Equal("/tmp/pictures", context.UploadPath);
            Assert.Equal("T1", context.WeblabOverrides["SOME_WEBLAB"]);
            Assert.False(context.WeblabOverrides.ContainsKey("NO_TREATMENT"));
            Assert.Equal("de", context.LanguageOverride);
        }

        [Fact]
        public void LogLevelTakesShortAndLongNamesAndKeepsInformationForAnUnknownOne()
        {
            Assert.Equal(LogEventLevel.Debug, StartupContext.Parse(new[] { "--log=d" }).LogLevel);
            // Level names match in short form and without regard to case; "loud" matches none, so
            // the level stays Information.
            Assert.Equal(LogEventLevel.Warning, StartupContext.Parse(new[] { "--log=WARN" }).LogLevel);
            Assert.Equal(LogEventLevel.Information, StartupContext.Parse(new[] { "--log=loud" }).LogLevel);
        }

        [Fact]
        public void SignoutWinsOverAnEarlierSourceFlag()
        {
            Assert.Equal(AppStartupFlags.AutoStart, StartupContext.Parse(new[] { "--source-autostart" }).StartupSource);
            // The later --signout replaces the AutoStart source that the flag before it set.
            Assert.Equal(AppStartupFlags.RestartFromSignout, StartupContext.Parse(new[] { "--source-autostart", "--signout" }).StartupSource);
        }

        [Fact]
        public void CrashFlagsSetTheirOwnBitsAndATestingStartOverridesThem()
        {
            // With all three crash flags given, the combined setting equals ShowCrash.
            var context = StartupContext.Parse(new[] { "--crash-show", "--crash-exit", "--crash-restart" });
            Assert.Equal(CrashSetting.ShowCrash, context.CrashSetting);

            // --source-testing overrides the earlier --crash-show and --log=error: ExitApp, Debug
            // level and metrics written to the database.
            var testing = StartupContext.Parse(new[] { "--crash-show", "--log=error", "--source-testing" });
            Assert.Equal(CrashSetting.ExitApp, testing.CrashSetting);
            Assert.Equal(LogEventLevel.Debug, testing.LogLevel);
            Assert.True(testing.WriteMetricsToDatabase);
        }

        [Fact]
        public void EnableSelectsTheAppModeAndTurnsPhotoOnboardingOffForSync()
        {
            var sync = StartupContext.Parse(new[] { "--enable=sync" });
            Assert.Equal(AppMode.Sync, sync.Enable);
            Assert.False(sync.ShowPhotoOnboarding);

            // Neither backup nor everything gives a known mode here, so Enable stays None and
            // photo onboarding stays on.
            var unknown = StartupContext.Parse(new[] { "--enable=backup", "--enable=everything" });
            Assert.Equal(AppMode.None, unknown.Enable);
            Assert.True(unknown.ShowPhotoOnboarding);
        }
    }
}
