/*
 * Checks the log sinks through real Serilog loggers that write under a new temp folder for each
 * test. The first test reads its lines back only after the logger is disposed, since disposing
 * flushes and closes the sink. The second counts the roll callbacks of a 500-byte sink. The third
 * writes two rolling sinks side by side in one folder, then checks which files
 * SendLogsForProcessing hands to the recording override.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics.Sinks;
using Amazon.Diagnostics.Spectator.Shared.Sinks;
using Serilog;
using Serilog.Events;
using Xunit;

namespace AmazonCloudDrive.Tests.Diagnostics
{
    // The rules the log files rest on: lines in the app's template with its level labels and bare
    // source names, a file that asks to be rolled once it reaches its size limit, and rolled files
    // kept up to the limit and sent by their own sink only.
    public class LogFileRulesTests
    {
        /// <summary>
        /// Every sink here uses this template; {NewLine}{Exception} puts an exception's text on the
        /// lines after its message.
        /// </summary>
        private const string Template = "[{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} {Level}] [{SourceContext}] {Message}{NewLine}{Exception}";

        /// <summary>
        /// A new GUID folder per call keeps each test's files, and the rolled-file count, apart
        /// from other runs.
        /// </summary>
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
            // AmazonTextFormatter writes the short labels Info and Warn and the SourceContext
            // value as it was given.
            Assert.EndsWith(" Info] [Sync] started", lines[0]);
            Assert.EndsWith(" Warn] [Sync] failed", lines[1]);
            Assert.StartsWith("System.InvalidOperationException: boom", lines[2]);
        }

        [Fact]
        public void FullFileStopsGrowingAndAsksToBeRolled()
        {
            var path = NewPath();
            var rollRequests = 0;
            // 500 is the size limit in bytes, and the last argument counts each request to roll.
            using (var logger = new LoggerConfiguration().WriteTo.Sink(new FileSink(path, new AmazonTextFormatter(Template, null), 500, null, () => rollRequests++)).CreateLogger())
            {
                // Each line runs to several dozen bytes, so 20 of them overshoot 500 several times
                // over.
                for (var i = 0; i < 20; i++)
                {
                    logger.Information("line {Number} of the size limit test", i);
                }
            }

            // A file that kept growing would hold all 20 lines, far past 600; the range allows for
            // one line either side of the limit.
            Assert.InRange(new FileInfo(path).Length, 400, 600);
            Assert.True(rollRequests > 0);
        }
    
        [Fact]
        public async Task RolledFilesAreKeptUpToTheLimitAndSentWithoutTheOtherLogsBeside()
        {
            var path = NewPath();
            var processed = new List<string>();
            // The error sink shares the folder and the processed list, so any of its files sent by
            // the main sink would show up as extra entries.
            using (var errors = new LoggerConfiguration().WriteTo.Sink(new RecordingSink(Path.ChangeExtension(path, ".error.log"), processed)).CreateLogger())
            using (var sink = new RecordingSink(path, processed))
            using (var logger = new LoggerConfiguration().WriteTo.Sink(sink).CreateLogger())
            {
                // At 1000 bytes per file, 60 lines fill several files, but only 3 may be kept.
                for (var i = 0; i < 60; i++)
                {
                    logger.Information("line {Number} of the rolling test", i);
                    errors.Information("error {Number}", i);
                }

                // The pattern needs a 2 right after "AmazonCloudDrive.", so it matches only the
                // rolled stamp names, not the live file or the error sink's files; the +1 counts
                // the live file.
                Assert.Equal(3, Directory.GetFiles(Path.GetDirectoryName(path), "AmazonCloudDrive.2*.log").Length + 1);
                Assert.True(await sink.SendLogsForProcessing());
            }

            Assert.Equal(2, processed.Count);
            Assert.All(processed, f => Assert.Matches(@"^AmazonCloudDrive\.\d{8}T\d{9}\.log$", Path.GetFileName(f)));
            Assert.Contains("line 59 of", File.ReadAllText(processed.Last()));
            Assert.True(File.Exists(Path.ChangeExtension(path, ".error.log")));
        }

        /// <summary>The rolling sink with its processing recorded instead of uploaded.</summary>
        private sealed class RecordingSink : RollingFileSink<LogEvent>
        {
            private readonly List<string> _processed;

            public RecordingSink(string path, List<string> processed)
                : base(path, new AmazonTextFormatter(Template, null), 1000, 3)
            {
                _processed = processed;
            }

            /// <summary>
            /// Returning true lets SendLogsForProcessing report success without uploading.
            /// </summary>
            public override Task<bool> ProcessFilesAsync(IEnumerable<string> potentialMatches)
            {
                _processed.AddRange(potentialMatches);
                return Task.FromResult(true);
            }
        }
}
}
