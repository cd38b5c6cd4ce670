/*
 * Declares the enums used as metric pivots and marks the dimensions with the Dimension attribute
 * and a metric type. Two helpers turn Weblab treatment strings into WeblabTreatmentType values.
 * Most dimensions are string-typed, and UploadReliabilityRetryIndex is the only one typed Long.
 * Some enums carry the attribute on a single member with an AllowedValues list instead of on the
 * type.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.CloudDrive.Services.Weblab.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// ExcludeFromCodeCoverage keeps these declarations and both helpers out of coverage results.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class Pivots
    {
        /// <summary>
        /// With a single member, this pivot has only one possible value.
        /// </summary>
        public enum SoftwareVersion
        {
            CurrentVersion,
        }

        /// <summary>
        /// Region, like SoftwareVersion, LoginWindowType, Delighter, DownloadPicker, Source,
        /// HomeTabEvent and TransferMode, has no Dimension attribute on the type.
        /// </summary>
        public enum Region
        {
            AU,
            BR,
            CA,
            CN,
            DE,
            ES,
            FR,
            GB,
            IT,
            JP,
            US,
            RestOfWorld
        }

        [Dimension(MetricType.String)]
        public enum MediaType
        {
            Photos,
            Videos,
            Other
        }

        [Dimension(MetricType.String)]
        public enum Reliability
        {
            Success,
            Failure,
        }
        
        [Dimension(MetricType.String)]
        public enum DriveWindowState
        {
            Closed,
            Open,
        }

        public enum LoginWindowType
        {
            IE,
            Edge,
        }

        [Dimension(MetricType.String)]
        public enum Attempt
        {
            Attempt,
            Failed,
            Success,
            NoContent
        }


        public enum Delighter
        {
            ThisDay,
            Stories
        }

        public enum DownloadPicker
        {
            FolderStatsDidNotTimeout,
            FolderStatsDidTimeout,
        }

        [Dimension(MetricType.String)]
        public enum SushiError
        {
            Unknown,
            Service,
            Network,
            Serialization,
            ObjectDisposed,
            Parse,
            LastRetry
        }

        public enum Source
        {
            S3,
            Deployment
        }
        
        public enum HomeTabEvent
        {
            Browse,
            FunFact,
            Memories,
            Recents,
            Stats
        }
        
        public enum TransferMode
        {
            Backup,
            Restore,
            Sync
        }

        public enum Info
        {
            /// <summary>
            /// The attribute sits on the member rather than the enum, with AllowedValues holding
            /// only "*"; Http.StatusCode, DriveFormat.Name and DatabaseActionName follow the same
            /// pattern.
            /// </summary>
            [Dimension(MetricType.String, AllowedValues = new[] {"*"})]
            Name,
        }

        public enum Http
        {
            [Dimension(MetricType.String, AllowedValues = new[] {"*"})]
            StatusCode,
        }

        [Dimension(MetricType.String)]
        public enum Endpoints
        {
            ContentUrl,
            FallbackContentUrl,
            DownloadUrl,
            UploadUrl
        }

        /// <summary>
        /// This enum carries the attribute on both the type and its one member, as
        /// DatabaseActionName does.
        /// </summary>
        [Dimension(MetricType.String)]
        public enum WeblabName
        {
            [Dimension(MetricType.String, AllowedValues = new[] { "*" })]
            WeblabName
        }

        [Dimension(MetricType.String)]
        public enum WeblabTreatmentType
        {
            TreatmentControl,
            TreatmentT1,
            TreatmentT2,
            /// <summary>
            /// Null is an ordinary member that both helpers below return when there is no
            /// treatment; it is not a null reference.
            /// </summary>
            Null
        }
        /// <summary>
        /// Matching uses exact, case-sensitive string equality. A null assignment gives Null, and
        /// "T1" and "T2" map to their own members. Any other value, such as "C", "t1", an empty
        /// string or a null Treatment, falls through to TreatmentControl.
        /// </summary>
        public static WeblabTreatmentType PivotFromWeblabAssignment([CanBeNull] Assignment assignment)
        {
            if (assignment == null)
            {
                return WeblabTreatmentType.Null;
            }

            if (assignment.Treatment == "T1")
            {
                return WeblabTreatmentType.TreatmentT1;
            }

            if (assignment.Treatment == "T2")
            {
                return WeblabTreatmentType.TreatmentT2;
            }

            return WeblabTreatmentType.TreatmentControl;
        }

        /// <summary>
        /// Same mapping from a bare string, except that an empty string also gives Null, whereas
        /// the helper above sends an empty Treatment to TreatmentControl.
        /// </summary>
        public static WeblabTreatmentType PivotFromRemoteHelperTreatment([CanBeNull] string treatment)
        {
            if (string.IsNullOrEmpty(treatment))
            {
                return WeblabTreatmentType.Null;
            }

            if (treatment == "T1")
            {
                return WeblabTreatmentType.TreatmentT1;
            }

            if (treatment == "T2")
            {
                return WeblabTreatmentType.TreatmentT2;
            }

            return WeblabTreatmentType.TreatmentControl;
        }

        [Dimension(MetricType.String)]
        public enum SqliteDllLoadErrorType
        {
            DllNotFound,
            DllFoundButNotLoaded,
            DllNuGetNotLoaded,
        }
        
        public enum DriveFormat
        {
            [Dimension(MetricType.String, AllowedValues = new[] { "*" })]
            Name
        }

        [Dimension(MetricType.String)]
        public enum FileDiscoveredSource
        {
            AutoSaveCreated,
            ManualCreated,
            AutoSaveModified,
            Errored,
            Skipped,
        }

        [Dimension(MetricType.String)]
        public enum SqliteProcessorArchitectureType
        {
            x86,
            x64,
            arm,
        }

        /// <summary>
        /// The only dimension in this class declared with MetricType.Long; its single member is
        /// RetryIndex.
        /// </summary>
        [Dimension(MetricType.Long)]
        public enum UploadReliabilityRetryIndex
        {
            RetryIndex
        }

        [Dimension(MetricType.String)]
        public enum CountStatus
        {
            DiscrepancyFound,
            SimilarityFound
        }

        [Dimension(MetricType.String)]
        public enum FileSize
        {
            SizeZeroTo5Mb,
            Size5To20Mb,
            Size20MbPlus,
        }

        [Dimension(MetricType.String)]
        public enum ScanSource
        {
            Enumeration,
            FileEvent
        }

        public enum SyncOperation
        {
            /// <summary>
            /// Unlike the other member-level dimensions, AllowedValues here lists 33 operation type
            /// names instead of "*".
            /// </summary>
            [Dimension(MetricType.String, AllowedValues = new[]{
                "MoveLocalFolderToTrashOperation",
                "UploadFileOperation",
                "MoveCloudFileOperation",
                "RenameCloudFolderOperation",
                "SetStatusToWaitingOperation",
                "ClearMetadataOperation",
                "DeleteLocalFileOperation",
                "RenameCloudFileOperation",
                "RenameLocalFileOperation",
                "RenameLocalFolderOperation",
                "MoveCloudFolderOperation",
                "UpdateCloudFileOperation",
                "DownloadFileOperation",
                "CreateLocalFolderOperation",
                "TrashCloudNodeOperation",
                "MoveLocalFileToTrashOperation",
                "DoNothingOperation",
                "MoveLocalFolderOperation",
                "MoveLocalFileOperation",
                "SetStatusToErroredOperation",
                "FixTransferTypeOperation",
                "RecreateCloudFolderOperation",
                "DelinkRecordOperation",
                "UnselectFolderOperation",
                "SetStatusToSyncedOperation",
                "UpdateFileSystemInfoOperation",
                "DeleteRecordOperation",
                "DeleteLocalFolderOperation",
                "ReupdateOperation",
                "IgnoredRecordOperation",
                "CreateCloudFolderOperation",
                "UpdateLocalFileOperation",
                "ResetRecordOperation"
            }
            )]
            Type
        }

        [Dimension(MetricType.String)]
        public enum SyncMigrationDialog
        {
            Warning,
            Migration
        }

        [Dimension(MetricType.String)]
        public enum BackupSessionEventType
        {
            BackupComplete,
            Foreground,
            Background,
        }

        /// <summary>
        /// Besides a plain Mismatch and FetchError, mismatches are split into members per field,
        /// such as Mismatch_ContentUrl and Mismatch_Region.
        /// </summary>
        [Dimension(MetricType.String)]
        public enum CdasMigrationMatch
        {
            Match,
            Mismatch,
            FetchError,
            Mismatch_ContentUrl,
            Mismatch_MetadataUrl,
            Mismatch_DownloadServiceUrl,
            Mismatch_UploadServiceUrl,
            Mismatch_ThumbnailServiceUrl,
            Mismatch_Region,
            Mismatch_CustomerExists,
            Mismatch_CountryAtSignup,
            Mismatch_RetailUrl
        }

        [Dimension(MetricType.String)]
        public enum FTUEFolderListErrorType
        {
            FailToAddFolder,
            FailToRemoveFolder
        }

        [Dimension(MetricType.String)]
        public enum DatabaseActionName
        {
            [Dimension(MetricType.String, AllowedValues = new[] {"*"})]
            DatabaseActionName,
        }

        [Dimension(MetricType.String)]
        public enum IntervalOption
        {
            Immediate,
            Never
        }

        [Dimension(MetricType.String)]
        public enum AppState
        {
            Idle,
            Transferring
        }

        [Dimension(MetricType.String)]
        public enum OutageRegion
        {
            NA,
            FE,
            EU,
            ALL,
        }
    }
}
