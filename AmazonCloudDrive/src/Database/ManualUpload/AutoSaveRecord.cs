/*
 * Stores one backed-up file or folder as a row of the backup table, keyed by schedule path, path
 * relative to that schedule, and schedule id. The application builds records from an UploadRecord
 * plus the schedule folder, and that step derives the relative path, parent path and names. The
 * database fills records through the parameterless constructor and the nested mapper, which turns
 * every writable public property without Ignore into a column. The setters for the schedule path,
 * relative path and relative parent path each rebuild the absolute Path and ParentPath, so those
 * stay in step whatever order the columns are assigned in. The file identifier and the parent node
 * list are stored as strings and turned into objects when assigned.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Newtonsoft.Json;
using SQLite;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    [Table("backup")]
    [TableMapper(typeof(AutoSaveRecordMapper))]
    public class AutoSaveRecord : IAutoSaveRecord
    {
        /// <summary>
        /// Backing fields for the three path columns; writes to them go through setters that call
        /// RecomputePaths so the in-memory absolute paths follow.
        /// </summary>
        private string _schedulePath;
        private string _relativePath;
        private string _relativeParentPath;

        /// <summary>
        /// Stored JSON text of the parent node ids; _nodeParentsArr below is its parsed form,
        /// refreshed only by the NodeParents setter and read by ParentId.
        /// </summary>
        private string _nodeParentsJson;
        private string[] _nodeParentsArr;

        /* Relative paths are favored over absolute paths for database encapsulation, 
         * as the database doesn't have to know about the schedule folders and can work
         * as-is without any schedule associated with it.
         * 
         * For this reason, please prefer relative path always unless there's a really good
         * reason not to do so.
         */

        /// <summary>
        /// This constructor was here only because our current Sqlite implementation demands it.
        /// 
        /// We only want <see cref="AutoSaveRecord.AutoSaveRecord(UploadRecord, string, SystemFileIdentifier)"/>
        /// to be used by the application though, to force proper association 
        /// of cloud storage schedule to individual file records
        /// </summary>
        [Obsolete("This only exists for the database to populate it and no one should be calling the default constructor")]
        public AutoSaveRecord()
        {
        }

        /// <summary>
        /// A null argument throws before any property is set. The schedule path is assigned first,
        /// so the later relative path assignments combine against it.
        /// </summary>
        public AutoSaveRecord(UploadRecord record, string schedulePath, SystemFileIdentifier systemFileIdentifier)
        {
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }

            if (schedulePath == null)
            {
                throw new ArgumentNullException("schedulePath");
            }

            if (systemFileIdentifier == null)
            {
                throw new ArgumentNullException("systemFileIdentifier");
            }

            SchedulePath = schedulePath;
            RelativePath = GetRelativePath(record, schedulePath);
            // Derived from the relative path rather than the record path, so the parent is
            // relative to the schedule folder as well.
            RelativeParentPath = PathEx.GetParentPath(RelativePath);
            ModifiedDate = record.ModifiedDate;
            Status = record.Status;
            Size = record.Size;
            StatusChanged = record.StatusChanged;
            ErrorCode = record.ErrorCode;
            TargetType = record.TargetType;
            // The friendly and cloud names start out equal, both the last segment of the record
            // path; SetCloudName can later change the cloud name for non-folder records only.
            FriendlyName = PathEx.GetFileName(record.Path);
            CloudName = PathEx.GetFileName(record.Path);
            ScheduleId = record.ScheduleId;
            RetryReason = record.RetryReason;
            SystemFileIdentifier = systemFileIdentifier;
        }

        /// <summary>
        /// The schedule folder itself maps to an empty relative path. Otherwise the schedule
        /// prefix, normalized with a trailing slash, is removed from the record path: if that
        /// prefix is C:\Photos\, a record path C:\Photos\2020\a.jpg yields 2020\a.jpg.
        /// </summary>
        private static string GetRelativePath(UploadRecord record, string schedulePath)
        {
            if (record.Path == schedulePath)
            {
                return string.Empty;
            }
            else
            {
                return record.Path.Replace(PathEx.NormalizePathWithTrailingSlash(schedulePath), string.Empty);
            }
        }

        #region Core

        [Column("id"), PrimaryKey, AutoIncrement]
        public long Id { get; set; }

        /// <summary>
        /// Together with relative_path and schedule_id this forms the unique key
        /// UIX_autosave_record, so a schedule holds at most one row per relative path.
        /// </summary>
        [Indexed("UIX_autosave_record", 1, Unique = true), Column("schedule_path")]
        public string SchedulePath
        {
            get => _schedulePath;
            set
            {
                // Null and empty are stored as given; any other value is normalized without a
                // trailing slash before the absolute paths are rebuilt.
                _schedulePath = string.IsNullOrEmpty(value) ? value : PathEx.NormalizePathWithoutTrailingSlash(value);
                RecomputePaths();
            }
        }

        [Indexed("UIX_autosave_record", 2, Unique = true), Column("relative_path")]
        public string RelativePath
        {
            get => _relativePath;
            set
            {
                _relativePath = string.IsNullOrEmpty(value) ? value : PathEx.NormalizePathWithoutTrailingSlash(value);
                RecomputePaths();
            }
        }

        /// <summary>
        /// Absolute paths are never stored; they live only in memory and are rebuilt by
        /// RecomputePaths whenever a path column changes.
        /// </summary>
        [Ignore]
        public string Path { get; private set; }

        [Ignore]
        public string ParentPath { get; private set; }

        private void RecomputePaths()
        {
            var scheduleFolderPath = SchedulePath;

            // A null relative path means the item is the schedule folder, so Path equals the
            // schedule path; otherwise the two are joined, e.g. C:\Photos and 2020\a.jpg give
            // C:\Photos\2020\a.jpg, and an empty relative path joins to C:\Photos unchanged.
            // ParentPath is built the same way from the relative parent path.
            this.Path = this.RelativePath == null ? scheduleFolderPath : System.IO.Path.Combine(scheduleFolderPath, this.RelativePath);
            this.ParentPath = this.RelativeParentPath == null ? scheduleFolderPath : System.IO.Path.Combine(scheduleFolderPath, this.RelativeParentPath);
        }

        #endregion

        #region Cloud Attributes

        [Column("node_id")]
        public string NodeId { get; set; }

        [Column("local_name")]
        public string FriendlyName { get; set; }

        [Column("cloud_name")]
        public string CloudName { get; set; }        

        /// <summary>
        /// A null name throws. For folders the name is only checked against FriendlyName through
        /// System.Assume and CloudName is left as it is; for every other target type it replaces
        /// CloudName.
        /// </summary>
        public void SetCloudName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (TargetType == TargetType.Folder)
            {
                System.Assume.AreEqual(FriendlyName, name, "folder cloud name");
            }
            else
            {
                CloudName = name;
            }
        }

        #endregion

        /// <summary>
        /// Unlike the schedule and relative path setters, this value is stored without
        /// normalization.
        /// </summary>
        [Column("relative_parent_path"), Indexed(Name = "IX_relative_parent_path")]
        public string RelativeParentPath
        {
            get => _relativeParentPath;
            set
            {
                _relativeParentPath = value;
                RecomputePaths();
            }
        }

        /// <summary>
        /// Persisted form of SystemFileIdentifier: reading gives its ToString text, or null when
        /// there is none. Assigning parses the text and, when parsing fails, keeps the identifier
        /// the record already had, which is null on a freshly loaded record.
        /// </summary>
        [Column("file_id")]
        public string FileId
        {
            get
            {
                return SystemFileIdentifier?.ToString();
            }
            set
            {
                if (SystemFileIdentifier.TryParse(value, out SystemFileIdentifier p))
                {
                    SystemFileIdentifier = p;
                }
            }
        }

        [Column("modified_date")]
        public DateTimeOffset ModifiedDate { get; set; }

        [Column("size")]
        public long Size { get; set; }

        [JetBrains.Annotations.CanBeNull]
        [Ignore]
        public SystemFileIdentifier SystemFileIdentifier { get; private set; }

        #region Status

        [Column("status")]
        public TransferStatus Status { get; set; }

        [Column("status_changed")]
        public DateTimeOffset StatusChanged { get; set; }

        /// <summary>
        /// Records sort by when their status last changed.
        /// </summary>
        DateTimeOffset IRecord.SortDate => StatusChanged;

        [Column("error_code")]
        public TransferError ErrorCode { get; set; }
        #endregion

        [Column("target_type")]
        public TargetType TargetType { get; set; }

        /// <summary>
        /// The version order of the file.
        /// This should be > 0 for any records that has been uploaded as a version to Cloud Drive. 
        /// </summary>
        [Column("version")]
        public int Version { get; set; }

        /// <summary>
        /// Holds a JSON array of parent node ids that is parsed as soon as it is assigned, so
        /// malformed JSON throws from this setter. Null or empty text clears the parsed array.
        /// </summary>
        [Column("node_parents")]
        public string NodeParents
        {
            get => this._nodeParentsJson;
            set
            {
                this._nodeParentsJson = value;
                if (!string.IsNullOrEmpty(this._nodeParentsJson))
                {
                    this._nodeParentsArr = JsonConvert.DeserializeObject<string[]>(this._nodeParentsJson);
                }
                else
                {
                    this._nodeParentsArr = null;
                }
            }
        }

        /// <summary>
        /// First parent in the stored array, e.g. ["a","b"] gives a; null when there is no array or
        /// it is empty. Having no setter, it is left out of the table by the mapper.
        /// </summary>
        public string ParentId => this._nodeParentsArr?.FirstOrDefault();

        [Column("content_version")]
        public int ContentVersion { get; set; }

        /// <summary>
        /// This backup path is from, retries needed etc...
        /// </summary>
        [Column("schedule_id"), Indexed("UIX_autosave_record", 3, Unique = true), Indexed(Name = "IX_backup_schedule_id")]
        public string ScheduleId { get; set; }

        [Column("retry_reason")]
        public RetryReason RetryReason { get; set; }

        /// <summary>
        /// Obsolete, DO NOT USE -- But should keep as this is part of the production database.
        /// </summary>
        [Obsolete("DO NOT USE THIS: This was only being used to check if backup went missing from the file-system to delete them - Now done by Backup's Enumeration Service")]
        [Column("last_scan_time")]
        public DateTimeOffset LastScanTime { get; set; }

        /// <summary>
        /// Named by the TableMapper attribute on AutoSaveRecord; it builds instances for SQLite and
        /// describes which properties become columns.
        /// </summary>
        public class AutoSaveRecordMapper : ITableMapper
        {
            /// <summary>
            /// Reflection delegates handed to every MappedColumn for writing and reading property
            /// values.
            /// </summary>
            private static readonly Action<System.Reflection.PropertyInfo, object, object> SetValue = (prop, obj, val) => prop.SetValue(obj, val, null);
            private static readonly Func<System.Reflection.PropertyInfo, object, object> GetValue = (prop, obj) => prop.GetValue(obj, null);

            public object CreateInstance(Type t)
            {
                if (t == null)
                {
                    throw new ArgumentNullException(nameof(t));
                }

                // The requested type is only checked for null; the result is an AutoSaveRecord
                // from the parameterless constructor, with every property at its default until the
                // columns are assigned.
                return new AutoSaveRecord();
            }

            public List<TableMapping.Column> GetColumns(Type t, CreateFlags createFlags = CreateFlags.None)
            {
                if (t == null)
                {
                    throw new ArgumentNullException("t");
                }

                var typeSchema = GetSchema(t);
                var instanceProps = typeSchema.GetProperties(BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.Instance);
                var colsls = new List<TableMapping.Column>();
                foreach (var instanceProp in instanceProps)
                {
                    // CanWrite is true for private setters too, so the Ignore attribute is what
                    // keeps Path, ParentPath and SystemFileIdentifier out of the table, while
                    // get-only properties such as ParentId fail CanWrite.
                    var ignore = instanceProp.GetCustomAttributes(typeof(IgnoreAttribute), true).Length != 0;
                    if (instanceProp.CanWrite && !ignore)
                    {
                        colsls.Add(new MappedColumn(instanceProp, SetValue, GetValue));
                    }
                }
                return colsls;
            }

            /// <summary>
            /// Returns the type unchanged, so columns come from the type passed in.
            /// </summary>
            public Type GetSchema(Type t)
            {
                if (t == null)
                {
                    throw new ArgumentNullException("t");
                }

                return t;
            }
        }
    }
}
