using System;
using Environment = System.Environment;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// Defines the strategy for determining if a schedule can be added, based on the folder.
    /// </summary>
    public class AllowedScheduleFolderStrategy : IAllowedScheduleFolderStrategy
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Schedules Manager.
        /// </summary>
        private readonly ISchedulesManager _schedulesManager;

        /// <summary>
        /// The app sync folder.
        /// </summary>
        private readonly IAppSyncFolder _syncFolder;

        /// <summary>
        /// The customer info provider.
        /// </summary>
        private readonly ICustomerSettings _customerSettings;

        /// <summary>
        /// Customize strings to match correct plural form for token count.
        /// </summary>
        private readonly Dictionary<string, string> _dictionaryWarningPlurals;

        /// <summary>
        /// Initializes a new instance of the <see cref="AllowedScheduleFolderStrategy"/> class.
        /// <param name="schedulesManager"><see cref="ISchedulesManager"/> for getting list of existing schedules.</param>
        /// <param name="syncFolder"><see cref="IAppSyncFolder"/> configurations object.</param>
        /// <param name="customerSettings"><see cref="ICustomerSettings"/> Customer settings info.</param>
        /// <param name="logger"><see cref="ILogger"/> instance.</param>
        /// </summary>
        public AllowedScheduleFolderStrategy([NotNull] ISchedulesManager schedulesManager,
            [NotNull] IAppSyncFolder syncFolder,
            [NotNull] ICustomerSettings customerSettings,
            [NotNull] ILogger logger)
        {
            // Keys are the singular warnings that GetScheduleFolderWarning returns. The root and
            // sync warnings map to themselves because they have no plural form. The overlapping
            // and restricted warnings map to their plural strings.
            _dictionaryWarningPlurals = new Dictionary<string, string>()
            {
                { Strings.clouddrive_desktop_schedules_rootfolder_warningmessage, Strings.clouddrive_desktop_schedules_rootfolder_warningmessage },
                { Strings.clouddrive_desktop_schedules_overlappingfolder_warningmessage, Strings.clouddrive_desktop_schedules_overlappingfolder_warningmessage_plural },
                { Strings.clouddrive_desktop_schedules_syncfolder_warningmessage, Strings.clouddrive_desktop_schedules_syncfolder_warningmessage },
                { Strings.clouddrive_desktop_schedules_restrictedfolder_warningmessage, Strings.clouddrive_desktop_schedules_restrictedfolder_warningmessage_plural },
            };

            _schedulesManager = schedulesManager;
            _syncFolder = syncFolder;
            _customerSettings = customerSettings;
            _logger = logger;
        }

        /// <summary>
        /// Gets the schedule warning, returns String.Empty if not condition is not triggered
        /// </summary>
        /// <param name="localPath">Folder to check.</param>
        /// <returns>Schedule Warning</returns>
        /// <remarks>
        /// do not allow a sync folder to be added to any schedule or restricted folders 
        /// do not allow a schedule folder to overlap with another schedule folder 
        /// label the folder if a schedule folder is a child, target folder is an ancestor, or if it is a restricted folder
        /// </remarks>
        public string GetScheduleFolderWarning([NotNull] string localPath)
        {
            // The checks run in a fixed order and the first match wins. A folder that both
            // overlaps a schedule and is restricted reports only the overlap warning.
            var windowsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // Only an exact match against the root of the drive holding the System folder triggers
            // this. If that folder path is empty, the check is skipped.
            if (!String.IsNullOrEmpty(windowsDirectory) && Path.GetPathRoot(windowsDirectory) == localPath)
            {
                return Strings.clouddrive_desktop_schedules_rootfolder_warningmessage;
            }

            // The path gets a trailing slash before it is compared with each schedule's path.
            if (IsOverlappingSchedule(PathEx.NormalizePathWithTrailingSlash(localPath)))
            {
                return Strings.clouddrive_desktop_schedules_overlappingfolder_warningmessage;
            }

            // The sync folder check applies only when Sync mode is on.
            if (_customerSettings.AppMode.HasFlag(AppMode.Sync))
            {
                // Flags a path equal to, inside, or containing the sync folder. Trailing slashes
                // keep a sibling such as "/Users/a/Sync2" from matching "/Users/a/Sync". These
                // comparisons are case-sensitive, unlike the restricted folder check.
                if (_syncFolder.Path == localPath || localPath.StartsWith(PathEx.NormalizePathWithTrailingSlash(_syncFolder.Path)) || _syncFolder.Path.StartsWith(PathEx.NormalizePathWithTrailingSlash(localPath)))
                {
                    return Strings.clouddrive_desktop_schedules_syncfolder_warningmessage;
                }
            }

            // A path whose attributes cannot be read counts as not a system folder, so only the
            // restricted list can still flag it.
            if (IsSystemFolder(localPath) || IsRestrictedFolder(localPath))
            {
                return Strings.clouddrive_desktop_schedules_restrictedfolder_warningmessage;
            }

            // Empty means no warning. GetWarningPlural returns null for it.
            return String.Empty;
        }

        /// <summary>
        /// Gets the warning plurals.
        /// </summary>
        /// <param name="warning">Warning string.</param>
        /// <returns>The plural warning.</returns>
        public string GetWarningPlural([NotNull] string warning)
        {
            // An unknown warning, including an empty string, leaves warningPlural null. Callers
            // get null, not the input back.
            _dictionaryWarningPlurals.TryGetValue(warning, out string warningPlural);
            return warningPlural;
        }

        /// <summary>
        /// Is system folder.
        /// </summary>
        /// <param name="localPath">Folder path to check.</param>
        /// <returns>Is an excluded system path</returns>
        private bool IsSystemFolder(string localPath)
        {
            // Any failure, such as a missing path or denied access, is logged and treated as not a
            // system folder.
            try
            {
                var attributes = File.GetAttributes(localPath);
                var isSystemFolder = attributes.HasFlag(FileAttributes.System);
                return isSystemFolder;
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, $"Failed to get file attributes for '{localPath}'.");
            }

            return false;
        }

        /// <summary>
        /// Is overlapping with an existing schedule.
        /// </summary>
        /// <param name="localPath">Local Path to check.</param>
        /// <returns>Is overlapping.</returns>
        private bool IsOverlappingSchedule(string localPath)
        {
            var schedules = _schedulesManager.ListSchedules();
            // Each call lists schedules afresh. With no schedules there is never an overlap.
            return schedules.Any(x => PathEx.IsOverlappingFolder(localPath, x.LocalPath));
        }

        /// <summary>
        /// Is a restricted folder.
        /// </summary>
        /// <param name="localPath">Local Path to check.</param>
        /// <returns>Is in restricted list.</returns>
        private bool IsRestrictedFolder(string localPath)
        {
            // Both sides end with a slash, so "/usr" matches "/usr/" and "/usr/local/" but not
            // "/usrdata/". Case is ignored, so "/USR/bin" also matches.
            var normalPath = PathEx.NormalizePathWithTrailingSlash(localPath);
            foreach (var path in MacRestrictedFolders)
            {
                var normalRestrictedPath = PathEx.NormalizePathWithTrailingSlash(path);

                // restricted to match or be a subfolder of a restricted folder
                if (normalRestrictedPath.Equals(normalPath, StringComparison.OrdinalIgnoreCase) || normalPath.StartsWith(normalRestrictedPath, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Restricted Folders.
        /// </summary>
        private List<Environment.SpecialFolder> WinRestrictedFolders
        {
            get
            {
                var restrictedFolders = new List<Environment.SpecialFolder>()
                {
                    Environment.SpecialFolder.ProgramFiles,
                    Environment.SpecialFolder.ProgramFilesX86,
                    Environment.SpecialFolder.CommonProgramFiles,
                    Environment.SpecialFolder.CommonProgramFilesX86,
                    Environment.SpecialFolder.System,
                    Environment.SpecialFolder.SystemX86,
                    Environment.SpecialFolder.Windows,
                };

                return restrictedFolders;
            }
        }

        /// <summary>
        /// A new list is built on every access. Entries are absolute paths and are compared after
        /// slash normalization.
        /// </summary>
        private List<string> MacRestrictedFolders
        {
            get
            {
                // when path.startswith each folder, it will return true. Appension begins with '/'.
                var restrictedFolders = new List<string>()
                {
                    "/Applications",
                    "/Developer",
                    "/Library",
                    "/Network",
                    "/System",
                    "/bin",
                    "/cores",
                    "/dev",
                    "/etc",
                    "/home", // at least for now
                    "/net",
                    "/opt",
                    "/private",
                    "/sbin",
                    "/usr",
                    "/var",
                };

                return restrictedFolders;
            }
        }
    }
}
