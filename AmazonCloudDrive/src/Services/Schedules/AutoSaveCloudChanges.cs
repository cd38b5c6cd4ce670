/*
 * Lists the backup records of one schedule whose cloud nodes have changed, so they can be saved
 * again. Both databases are attached to one connection so a single SQL query can join the backup
 * table against the nodes table. The union has two parts. The first is every record whose path
 * lies at or beneath a folder that was renamed, moved or made unavailable. The second is every
 * file record whose name, content version, status or parents no longer match.
 */
using System.Collections.Generic;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.Schedules
{
    /// <summary>
    /// Finds all cloud changes to be auto saved by comparing last backed up info against the nodes database.
    /// </summary>
    /// <remarks>
    /// For files: compares cloud_name, content_version, node_id (to populate relative path)
    /// For folders: compares local_name, node_id (to populate relative path)
    /// 
    /// To help with performance, compares the local version (version) against the node version (nodes.version) and only inner-joins on nodes where they differ.
    /// </remarks>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class AutoSaveCloudChanges : IAutoSaveCloudChanges
    {
        /// <summary>
        /// Both databases are cast to BaseDatabase for BaseDatabase.Attach, so each implementation
        /// must derive from it.
        /// </summary>
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly IManualUploadDatabase _manualUploadDatabase;

        public AutoSaveCloudChanges([NotNull] ICloudDriveDatabase cloudDriveDatabase, [NotNull] IManualUploadDatabase manualUploadDatabase)
        {
            _cloudDriveDatabase = cloudDriveDatabase;
            _manualUploadDatabase = manualUploadDatabase;
        }

        public List<AutoSaveRecord> GetCloudChanges([NotNull] string scheduleId)
        {
            // Aliases under which the two databases are attached to the shared connection.
            const string CloudDb = "clouddb";
            const string ManualUploadDb = "uploadsdb";

            // The positional ? parameters are bound in text order: the schedule id, the separator
            // twice for the path match, then the schedule id again for the file part. The
            // separator is appended to both sides of the LIKE so a sibling with a longer name is
            // not matched. With a separator of \ and modified folder C:\Photos\2019, the pattern
            // is C:\Photos\2019\%. C:\Photos\2019\a.jpg\ matches it, but C:\Photos\2019b\ does
            // not. The rtrim drops the trailing separator when relative_path is empty.
            var cloudChangesRecords = BaseDatabase.Attach((BaseDatabase)_cloudDriveDatabase, (BaseDatabase)_manualUploadDatabase, CloudDb, ManualUploadDb, conn =>
                conn.Query<AutoSaveRecord>(
                        $@"
                          select backup_original_folders.* from backup backup_original_folders,
                                     (select rtrim(backup_modified_folders.schedule_path || '{PathEx.DirectorySeparatorString}' || backup_modified_folders.relative_path, '{PathEx.DirectorySeparatorString}') as modified_parent_path from backup backup_modified_folders 
                                     join nodes on backup_modified_folders.node_id = nodes.id
                                        where backup_modified_folders.version != nodes.version and backup_modified_folders.target_type={(int)TargetType.Folder}
                                        and backup_modified_folders.schedule_id = ?
                                        and (backup_modified_folders.local_name != nodes.name or nodes.status != '{NodeStatus.Available}' or nodes.parents != backup_modified_folders.node_parents)
                                     )
                                     where rtrim(backup_original_folders.schedule_path || '{PathEx.DirectorySeparatorString}' || backup_original_folders.relative_path, '{PathEx.DirectorySeparatorString}') || ? like modified_parent_path || ? || '%'
                          union
                          select backup_modified_files.* from backup backup_modified_files 
                          join nodes on backup_modified_files.node_id = nodes.id
                              where backup_modified_files.version != nodes.version and backup_modified_files.target_type={(int)TargetType.File}
                                  and backup_modified_files.schedule_id = ?
                                  and (backup_modified_files.cloud_name != nodes.name or backup_modified_files.content_version != nodes.content_version or nodes.status != '{NodeStatus.Available}' or nodes.parents != backup_modified_files.node_parents);", scheduleId, PathEx.DirectorySeparatorString, PathEx.DirectorySeparatorString, scheduleId),
                    5, nameof(GetCloudChanges));

            // UNION removes rows that both parts return, so a changed file inside a changed folder
            // appears once.
            return cloudChangesRecords;
        }
    }
}
