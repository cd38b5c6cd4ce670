/*
 * Serilog sink that writes only crash-report events, each into its own file in one directory, and
 * ignores every other event. Files are named appcrash-{hash}-{n}.crash, where the hash comes from
 * the event. Before each write, every existing file with the same hash is read for its highest n
 * and then deleted. The new file gets n + 1, so the latest crash for a hash replaces the earlier
 * ones while the number keeps counting repeats. All of this runs under one lock so concurrent
 * emits cannot pick the same number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Amazon.CloudDrive;
using Serilog;
using Serilog.Core;
using Serilog.Debugging;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Display;
using Constants = Amazon.CloudDrive.Constants;

namespace Amazon.Diagnostics.Spectator
{
    // https://github.com/serilog/serilog/wiki/Developing-a-sink
    [ExcludeFromCodeCoverage]
    public class CrashReportSink : ILogEventSink
    {
        /// <summary>
        /// Together with CrashExtension this forms the name pattern that GetFileName builds and
        /// GetCrashDuplicateCount strips back off to recover the number.
        /// </summary>
        public const string CrashPrefix = "appcrash-";
        public const string CrashExtension = ".crash";
        private readonly string _path;
        /// <summary>
        /// Serialises the scan, delete and write sequence in Emit, so two crashes with the same
        /// hash cannot both pick the same file number.
        /// </summary>
        private readonly object _syncRoot;
        private readonly ITextFormatter _textFormatter;

        public CrashReportSink(string path)
        {
            _ = path ?? throw new ArgumentNullException(nameof (path));
            _syncRoot = new object();
            // File.GetAttributes throws when the path doesn't exist, so the directory must already
            // exist when the sink is constructed.
            var attr = File.GetAttributes(path);
            if (!attr.HasFlag(FileAttributes.Directory))
            {
                throw new ArgumentException($"'{path}' is not a directory.", nameof (path));
            }

            // Writes only the rendered message text followed by a newline, with no timestamp or
            // level.
            _textFormatter = new MessageTemplateTextFormatter ("{Message}{NewLine}");
            _path = path;
        }

        public void Emit(LogEvent logEvent)
        {
            _ = logEvent ?? throw new ArgumentNullException(nameof (logEvent));
            // Events of any other type are dropped silently, so this sink can share a logger
            // pipeline with ordinary sinks.
            if (logEvent is not CrashReportEvent crashEvent)
            {
                return;
            }

            lock (_syncRoot)
            {
                // Recreates the directory if it was removed after construction; if that fails,
                // File.Open below throws.
                EnsurePathExists();
                var hash = crashEvent.EventsHash;
                // Runs under the same lock; Monitor locks are reentrant, so the nested lock in
                // GetCrashDuplicateCount does not deadlock.
                var duplicateCount = GetCrashDuplicateCount(hash);
                // The count is stored on the event as a string scalar property, set before the
                // event is formatted.
                logEvent.AddOrUpdateProperty(new LogEventProperty("CrashDuplicateCount", new ScalarValue(duplicateCount.ToString())));
                var file = GetFileName(hash, duplicateCount.ToString());
                var filePath = Path.Combine(_path, file);
                // The writer owns the stream and disposes it with itself; FileShare.Read lets
                // other processes read the file while it is open.
                var stream = File.Open(filePath, FileMode.Append, FileAccess.Write, FileShare.Read);
                using var writer = new StreamWriter(stream, Constants.UTF8NoBOM);
                _textFormatter.Format(crashEvent, writer);
                writer.Flush();
            }
        }

        private static string GetFileName(string hash, string index)
        {
            return $"{CrashPrefix}{hash}-{index}{CrashExtension}";
        }

        private IList<string> GetExistingLogFiles(string hash)
        {
            try
            {
                // The "*" wildcard matches appcrash-{hash}-*.crash; only bare file names are
                // returned, which the number parsing below relies on.
                return Directory.GetFiles(_path, GetFileName(hash, "*")).Select(Path.GetFileName).ToList();
            }
            catch (DirectoryNotFoundException)
            {
                // A missing directory counts as having no earlier crashes.
                return new List<string>(0);
            }
        }

        /// <summary>
        /// Returns one more than the highest number among existing files for this hash, and deletes
        /// all of those files. For example, with appcrash-ab-1.crash and appcrash-ab-3.crash
        /// present, it returns 4 and removes both; with none present, it returns 1.
        /// </summary>
        private int GetCrashDuplicateCount(string hash)
        {
            lock (_syncRoot)
            {
                var fileNamePrefix = $"{CrashPrefix}{hash}-";
                var fileNamePostFix = $"{CrashExtension}";
                var logFiles = GetExistingLogFiles(hash);
                var counts = logFiles
                    .Select(x => x.Replace(fileNamePrefix, "")
                    .Replace(fileNamePostFix, ""));
                var maxCount = 0;
                foreach (var c in counts)
                {
                    // Suffixes that are not integers are skipped for the maximum, but those files
                    // are still deleted by the loop below.
                    if (int.TryParse(c, out var count))
                    {
                        maxCount = Math.Max(maxCount, count);
                    }
                }

                foreach (var logFile in logFiles)
                {
                    try
                    {
                        // A failed delete is ignored, so a file that could not be removed is found
                        // again on the next emit.
                        File.Delete(Path.Combine(_path, logFile));
                    }
                    catch (Exception){}
                }

                maxCount++;
                return maxCount;
            }
        }

        private void EnsurePathExists()
        {
            // this might fail, for example, when the user does not have permission to create the folder,
            // or the tilde '~' is given and the person does not have write access to cwd. We just want to
            // get on with our lives!
            // https://github.com/serilog-contrib/Serilog.Sinks.RollingFileAlternate/blob/e8b51fb79a2e72c571652e1d4a5a424c09e20e59/src/Serilog.Sinks.RollingFileAlternate/RollingLogFileWriter.cs#L41
            try
            {
                if (!Directory.Exists(_path))
                {
                    Directory.CreateDirectory(_path);
                }
            }
            catch (Exception exception)
            {
                SelfLog.WriteLine("Failed to create directory {0}: {1}", _path, exception);
            }
        }
    }
}
