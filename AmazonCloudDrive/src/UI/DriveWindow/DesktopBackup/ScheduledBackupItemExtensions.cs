/*
 * Turns a ScheduledBackupItem back into a schedule record and derives the item's display name from
 * its path.
 */
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Splat;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    public static class ScheduledBackupItemExtensions
    {
        public static IScheduleRecord ToScheduleRecord([NotNull] this ScheduledBackupItem item)
        {
            // A loaded record is updated in place, so it is the same object returned. Without one,
            // a new ScheduleRecord is created. The cast requires the record to implement
            // IMutableScheduleRecord.
            var record = item.ScheduleRecord ?? new ScheduleRecord();
            var rec    = (IMutableScheduleRecord)record;
            rec.LocalPath           = item.Path;
            rec.DestinationNodeId   = item.DestinationNodeId;
            rec.ContentFilter       = item.ContentFilter;
            rec.ConflictResolution  = item.ConflictResolution;
            // For example, Everything with AvoidDuplicates true still stores None.
            rec.DeduplicateOptions  = item.ContentFilter == ContentFilter.Everything
                                        ? DeduplicateOptions.None
                                        : item.AvoidDuplicates
                                        ? DeduplicateOptions.PhotosAndVideos
                                        : DeduplicateOptions.None;
            // The interval is stored as the string form of its expression, or null when the
            // conversion gives null.
            rec.Interval            = item.Interval.ConvertToIntervalExpression()?.ToString();
            return record;
        }

        public static string GetNameFromPath([NotNull] this ScheduledBackupItem item)
        {
            // Without a registered IFileSystem service, the name is an empty string.
            var fileSys = Locator.Current.GetService<IFileSystem>();
            if (fileSys == null)
            {
                return string.Empty;
            }

            // An external drive's root path is named by the drive's display name. Any other path
            // uses its last segment.
            if (item.IsExternal && fileSys.GetPathRoot(item.Path) == item.Path)
            {
                var details = fileSys.GetDriveDetails(item.Path);
                return details == null ? string.Empty : details.DisplayName;
            }

            return PathEx.GetFileName(item.Path) ?? string.Empty;
        }
    }
}
