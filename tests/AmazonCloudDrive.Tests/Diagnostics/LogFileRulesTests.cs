using System;
using System.IO;
using Amazon.CloudDrive.Diagnostics.Sinks;
using Amazon.Diagnostics.Spectator.Shared.Sinks;
using Serilog;
using Xunit;

namespace AmazonCloudDrive.Tests.Diagnostics
{
    // The rules the log files rest on: lines in the app's template with its level labels and bare
    // source names, and a file that asks to be rolled once it reaches its size limit.
    public class LogFileRulesTests
    {
        private const string Template = "[{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} {Level}] [{SourceContext}] {Message}{NewLine}{Exception}";

        private static string NewPath() => Path.Combine(Path.GetTempPath(), "clouddrive-log-" + Guid.NewGuid().ToString("N"), "AmazonCloudDrive.log");

        [Fact]
        public void LinesUseTheAppLevelLabelsAndBareSourceNames()
        {
            var path = NewPath();
            using (var logger = new LoggerConfiguration().WriteTo.Sink(new FileSink(path, new AmazonTextFormatter(Template, null), null)).CreateLogger())
            {
                logger.ForContext("SourceContext", "Sync").Information("started");
                logger.ForContext("SourceContext", "Sync").Warning(new InvalidOperationException("boom"), "failed");
            }

            var lines = File.ReadAllLines(path);
            Assert.EndsWith(" Info] [Sync] started", lines[0]);
            Assert.EndsWith(" Warn] [Sync] failed", lines[1]);
            Assert.StartsWith("System.InvalidOperationException: boom", lines[2]);
        }

        [Fact]
        public void FullFileStopsGrowingAndAsksToBeRolled()
        {
            var path = NewPath();
            var rollRequests = 0;
            using (var logger = new LoggerConfiguration().WriteTo.Sink(new FileSink(path, new AmazonTextFormatter(Template, null), 500, null, () => rollRequests++)).CreateLogger())
            {
                for (var i = 0; i < 20; i++)
                {
                    logger.Information("line {Number} of the size limit test", i);
                }
            }

            Assert.InRange(new FileInfo(path).Length, 400, 600);
            Assert.True(rollRequests > 0);
        }
    }
}
