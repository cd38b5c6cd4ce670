using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// Fixed values of the app: its folders (under the user's home, as on the Mac:
    /// ~/Library/Application Support, ~/Library/Logs), sizes, OS versions and names.
    /// </summary>
    public static class Constants
    {
        public const string AppFolderName = "CloudDrive";

        public const long KiloByte = 1024L;

        public const long MegaByte = 1024L * KiloByte;

        public static readonly Encoding UTF8NoBOM = new UTF8Encoding(false);

        public static string UserDirectoryPath => System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);

        public static string LocalStoragePath => Path.Combine(UserDirectoryPath, "Library", "Application Support", AppFolderName);

        public static string DatabaseStoragePath => Path.Combine(LocalStoragePath, "Databases");

        public static string ThumbnailPath => Path.Combine(LocalStoragePath, "Thumbnails");

        public static string ThisDayThumbnailPath => Path.Combine(ThumbnailPath, "ThisDay");

        public static string ScriptsPath => Path.Combine(LocalStoragePath, "Scripts");

        public static string MinervaLogsPath => Path.Combine(LocalStoragePath, "Minerva");

        public static string WeblabNativeClientPath => Path.Combine(LocalStoragePath, "Weblab");

        /// <summary>
        /// The file that counts the recent crashes ("ticks:count").
        /// </summary>
        public static string CrashFrequencyPath => Path.Combine(LocalStoragePath, "crash-frequency");

        public static string LogsPath => Path.Combine(UserDirectoryPath, "Library", "Logs", AppFolderName);

        public static string CrashLogsPath => Path.Combine(LogsPath, "Crashes");

        /// <summary>
        /// Where the system writes the .crash reports of native crashes.
        /// </summary>
        public static string NativeCrashLogsPath => Path.Combine(UserDirectoryPath, "Library", "Logs", "DiagnosticReports");

        public const string InstallerNativeCrashFilePrefix = "CloudDriveInstaller";

        /// <summary>
        /// Crashes older than this no longer count towards the crash limit.
        /// </summary>
        public static readonly TimeSpan CrashFrequencyMaxCrashesWindow = TimeSpan.FromHours(1);

        public const string ClosePopoverCalloutEvent = "ClosePopoverCalloutEvent";

        public static readonly Version ElCapitan = new Version(10, 11);

        public static readonly Version Mojave = new Version(10, 14);

        public static readonly Version BigSur = new Version(11, 0);

        /// <summary>
        /// The languages the release notes are written in.
        /// </summary>
        public static readonly IReadOnlyCollection<string> ReleaseNotesLanuageCodes = new[] { "de", "en", "es", "fr", "it", "ja", "pt", "zh" };

        public static readonly char[] InvalidCloudDriveFolderNameCharacters = { '/', '\\' };

        /// <summary>
        /// The cloud folder files dropped on the app go to when no other is chosen.
        /// </summary>
        public static readonly IEnumerable<string> DefaultDragDropDestination = new[] { "Uploads" };

        /// <summary>
        /// A quick scan takes a file as changed when its size or date changed.
        /// </summary>
        public static readonly IEnumerable<ChangeIndicator> DefaultQuickScanChangeIndicatorCombinations = new[] { ChangeIndicator.Size, ChangeIndicator.ModifiedDate };

        /// <summary>
        /// A deep scan also looks at the file's identity on its volume.
        /// </summary>
        public static readonly IEnumerable<ChangeIndicator> DefaultDeepScanChangeIndicatorCombinations = new[] { ChangeIndicator.Size, ChangeIndicator.ModifiedDate, ChangeIndicator.SystemFileIdentifier };

        public static class NodeKind
        {
            public const string ASSET = "ASSET";
            public const string FOLDER = "FOLDER";
        }

        public static class NodeStatus
        {
            public const string AVAILABLE = "AVAILABLE";
            public const string TRASH = "TRASH";
            public const string PURGED = "PURGED";
        }

        public static class NodeAssetType
        {
            public const string LIVE_VIDEO = "LIVE_VIDEO";
        }
    }
}
