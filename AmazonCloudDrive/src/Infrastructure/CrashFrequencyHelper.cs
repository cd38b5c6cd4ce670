/*
 * Keeps a crash counter on disk so that an application which keeps crashing stops itself at
 * startup. The file holds "ticks:count", where ticks is the UTC time of the first crash in the
 * current window. IncrementCrashFrequencyCounter adds one per crash and starts a new window once
 * the old one is older than Constants.CrashFrequencyMaxCrashesWindow.
 * KillThisInstanceIfCrashedTooFrequently reads the same file and ends the process at 10 or more
 * crashes inside the window. File and process access go through virtual methods that subclasses
 * can replace.
 */
using System;
using System.Diagnostics;
using System.IO;

#nullable enable
namespace Amazon.CloudDrive.Infrastructure
{
    public class CrashFrequencyHelper
    {
        private static string CrashPath => Constants.CrashFrequencyPath;

        public CrashFrequencyHelper()
        {
        }

        /// <summary>
        /// Shared instance; the public constructor still allows separate instances, which all use
        /// the same file.
        /// </summary>
        public static CrashFrequencyHelper Instance { get; } = new CrashFrequencyHelper();

        public virtual void Kill() => Process.GetCurrentProcess().Kill();

        public virtual string GetContents()
        {
            if (!File.Exists(CrashPath))
            {
                // A missing file reads as empty, which both callers treat as no crash history.
                return string.Empty;
            }

            var contents = File.ReadAllText(CrashPath);

            return contents;
        }

        /// <summary>
        /// Writes the format the two readers split on ':'. Callers pass a UTC time, so the ticks
        /// are UTC ticks.
        /// </summary>
        public virtual void SetContents(DateTimeOffset dateUtc, int count) =>
            File.WriteAllText(CrashPath, $"{dateUtc.Ticks}:{count}");

        /// <summary>
        /// Only exceptions matched by IsFilePermissionOrIOException are ignored, so a locked or
        /// protected file leaves the old contents in place.
        /// </summary>
        public virtual void DeleteContents()
        {
            try
            {
                if (File.Exists(CrashPath))
                {
                    File.Delete(CrashPath);
                }
            }
            catch (Exception ex) when (ex.IsFilePermissionOrIOException())
            {
            }
        }

        public void KillThisInstanceIfCrashedTooFrequently(Action? onKill = null)
        {
            onKill ??= () => { };
            var contents = GetContents();

            if (string.IsNullOrWhiteSpace(contents))
            {
                return;
            }

            var splits = contents.Split(':');
            var shouldKill = false;

            // Malformed contents are deleted and never cause a kill.
            if (splits.Length != 2)
            {
                DeleteContents();
                contents = string.Empty;
            }

            var date = DateTimeOffset.UtcNow;
            if (splits.Length == 2)
            {
                var contentDate = splits[0];
                var contentCount = splits[1];

                long ticks = 0;
                // When parsing fails, ticks stays 0, so the date becomes the earliest possible
                // value and the window check below deletes the file without killing.
                if (!long.TryParse(contentDate, out ticks))
                {
                    DeleteContents();
                    contents = string.Empty;
                }

                date = new DateTimeOffset(ticks, TimeSpan.Zero);

                var count = 0;
                if (!int.TryParse(contentCount, out count))
                {
                    DeleteContents();
                    contents = string.Empty;
                }

                // Example: "T:12", with T inside the window, sets shouldKill; the same count with
                // an expired T is cleared just below.
                if (count >= 10)
                {
                    shouldKill = true;
                }

                if (DateTimeOffset.UtcNow - date > Constants.CrashFrequencyMaxCrashesWindow)
                {
                    shouldKill = false;
                    DeleteContents();
                }
            }

            if (shouldKill)
            {
                // The callback runs first because Kill ends the process and nothing after it
                // executes.
                onKill();
                Kill();
            }
        }

        public int /*crash count*/ IncrementCrashFrequencyCounter()
        {
            var contents = GetContents();
            var date = DateTimeOffset.UtcNow;
            var count = 0;

            if (!string.IsNullOrWhiteSpace(contents))
            {
                var splits = contents.Split(':');
                if (splits.Length != 2)
                {
                    DeleteContents();
                    contents = string.Empty;
                }

                if (splits.Length == 2)
                {
                    var contentDate = splits[0];
                    var contentCount = splits[1];

                    long ticks = 0;
                    if (!long.TryParse(contentDate, out ticks))
                    {
                        DeleteContents();
                        contents = string.Empty;
                    }

                    // The stored date is kept rather than replaced with now, so the window is
                    // measured from the first crash and not from the latest one.
                    date = new DateTimeOffset(ticks, TimeSpan.Zero);

                    count = 0;
                    if (!int.TryParse(contentCount, out count))
                    {
                        DeleteContents();
                        contents = string.Empty;
                    }

                    // An expired window clears contents, so the block below restarts the count at
                    // the current time.
                    if (DateTimeOffset.UtcNow - date > Constants.CrashFrequencyMaxCrashesWindow)
                    {
                        contents = string.Empty;
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(contents))
            {
                date = DateTimeOffset.UtcNow;
                count = 0;
            }

            // Example: a stored count of 3 inside the window is written back as 4 with its
            // original date; an empty or expired file is written as 1 with the current time.
            count++;

            SetContents(date, count);

            return count;

        }
    }
}
