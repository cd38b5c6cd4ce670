namespace Amazon.CloudDrive
{
    using Amazon.CloudDrive.Database.ManualUpload;
    using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
    using Amazon.Minerva.Api;

    public static partial class HealthMetrics
    {
        /// <summary>
        /// The Predefined and Dimension attributes apply to the enum as a whole. Individual members
        /// only add their own Minerva attribute on top.
        /// </summary>
        [Predefined(Predefined.Coral, Predefined.Title)]
        [Dimension(MetricType.String)]
        public enum Request
        {
            /// <summary>
            /// Every Request member carries a Minerva attribute with a metric-group string, a key
            /// string, a sampling rate and the HTTP status code pivot as its dimension. Members
            /// whose two strings match report into the same group. Upload-path calls like this one
            /// use a sampling rate of 1, so every call is recorded.
            /// </summary>
            [MinervaMetric("kpzczsq6", "iieh/2/01330600", MetricType.Long, SamplingRate = 1d, Dimensions = new object[] { Pivots.Http.StatusCode })]
            AbortMultipartUpload,
            [MinervaMetric("kpzczsq6", "iieh/2/01330600", MetricType.Long, SamplingRate = 1d, Dimensions = new object[] { Pivots.Http.StatusCode })]
            CompleteMultipartUpload,
            /// <summary>
            /// A sampling rate of 0.1 records about one call in ten. For example, 500
            /// GetAccountInfo calls would yield roughly 50 data points. Keep this in mind when
            /// comparing counts against members sampled at 1.
            /// </summary>
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            GetAccountInfo,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            GetAuthNode,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            GetChanges,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            GetMultipartUploadProgress,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            GetSearchKey,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            GetSubscription,
            /// <summary>
            /// A sampling rate of 0.05 records about one call in twenty, the sparsest rate in this
            /// enum. For example, 1,000 calls would yield roughly 50 data points.
            /// </summary>
            [MinervaMetric("fafjn39e", "5srb/2/01330600", MetricType.Long, SamplingRate = 0.05, Dimensions = new object[] { Pivots.Http.StatusCode })]
            GetWeblabAssignments,
            [MinervaMetric("kpzczsq6", "iieh/2/01330600", MetricType.Long, SamplingRate = 1d, Dimensions = new object[] { Pivots.Http.StatusCode })]
            InitiateMultipartUploadPost,
            [MinervaMetric("kpzczsq6", "iieh/2/01330600", MetricType.Long, SamplingRate = 1d, Dimensions = new object[] { Pivots.Http.StatusCode })]
            InitiateMultipartUploadPut,
            [MinervaMetric("kpzczsq6", "iieh/2/01330600", MetricType.Long, SamplingRate = 1d, Dimensions = new object[] { Pivots.Http.StatusCode })]
            PostNode,
            [MinervaMetric("kpzczsq6", "iieh/2/01330600", MetricType.Long, SamplingRate = 1d, Dimensions = new object[] { Pivots.Http.StatusCode })]
            PutNode,
            [MinervaMetric("fafjn39e", "5srb/2/01330600", MetricType.Long, SamplingRate = 0.05, Dimensions = new object[] { Pivots.Http.StatusCode })]
            RecordTriggers,
            [MinervaMetric("kpzczsq6", "iieh/2/01330600", MetricType.Long, SamplingRate = 1d, Dimensions = new object[] { Pivots.Http.StatusCode })]
            ResumableUploadCreate,
            [MinervaMetric("fafjn39e", "5srb/2/01330600", MetricType.Long, SamplingRate = 0.05, Dimensions = new object[] { Pivots.Http.StatusCode })]
            ResumableUploadGetResumeState,
            [MinervaMetric("fafjn39e", "5srb/2/01330600", MetricType.Long, SamplingRate = 0.05, Dimensions = new object[] { Pivots.Http.StatusCode })]
            ResumableUploadOverwrite,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            ResumableUploadResume,
            [MinervaMetric("kpzczsq6", "iieh/2/01330600", MetricType.Long, SamplingRate = 1d, Dimensions = new object[] { Pivots.Http.StatusCode })]
            UploadPart,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            GetNodeIdForLocalId,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            GetNode,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            PatchNode,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            MoveNode,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            TrashNode,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            GetEndpoint,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            GetPreferences,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            GetUsage,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            SetupSource,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            CdsPostNode,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            ListChildren,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            ListNodes,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            GetThumbnail,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            GetQuota,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            GetAccountFeatures,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            CreateCollageNarrative,
            /// <summary>
            /// This member shares its group string with the 0.1-rate members but uses a different
            /// key string, so it reports under a separate key from the other members of that group.
            /// </summary>
            [MinervaMetric("08iglwdt", "rud9/2/01330660", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            GetAccountFeaturesPhotosBff,
            [MinervaMetric("08iglwdt", "rud9/2/01330660", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            SetupAccount,
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            GetNodesToUpload,
            /// <summary>
            /// Enum values here are implicit and follow declaration order. Inserting a member above
            /// this one shifts the numeric value of every later member, including this one.
            /// </summary>
            [MinervaMetric("08iglwdt", "463z/2/02330460", MetricType.Long, SamplingRate = 0.1, Dimensions = new object[] { Pivots.Http.StatusCode })]
            Unknown
        }

        /// <summary>
        /// Only Count adds a ConflictResolution dimension type. The other members are plain
        /// counters under a shared key.
        /// </summary>
        [Predefined(Predefined.Coral, Predefined.Title)]
        public enum ResumableUploads
        {
            /// <summary>
            /// Count uses a different key string from the state members below it, so it reports
            /// separately from them even though the group string is the same.
            /// </summary>
            [MinervaMetric("6vo4ib8x", "drlt/2/04330400", MetricType.Long, DimensionTypes = new[] { typeof(ConflictResolution) })]
            Count,
            [MinervaMetric("6vo4ib8x", "nl4i/2/01330600", MetricType.Long)]
            RetryLater,
            [MinervaMetric("6vo4ib8x", "nl4i/2/01330600", MetricType.Long)]
            Completing,
            [MinervaMetric("6vo4ib8x", "nl4i/2/01330600", MetricType.Long)]
            AbortingRetryLater,
            [MinervaMetric("6vo4ib8x", "nl4i/2/01330600", MetricType.Long)]
            AbortingCompleting,
            [MinervaMetric("6vo4ib8x", "nl4i/2/01330600", MetricType.Long)]
            Completed,
            [MinervaMetric("6vo4ib8x", "nl4i/2/01330600", MetricType.Long)]
            Failed,
            [MinervaMetric("6vo4ib8x", "nl4i/2/01330600", MetricType.Long)]
            Expired,
            [MinervaMetric("6vo4ib8x", "nl4i/2/01330600", MetricType.Long)]
            ZeroByteFileTotalRequests,
            [MinervaMetric("6vo4ib8x", "nl4i/2/01330600", MetricType.Long)]
            OverFiveGigaByteVideoFileTotalRequests,
            [MinervaMetric("6vo4ib8x", "nl4i/2/01330600", MetricType.Long)]
            BackupUploadOverwrite,
            [MinervaMetric("6vo4ib8x", "nl4i/2/01330600", MetricType.Long)]
            NameConflictSkip,
            [MinervaMetric("6vo4ib8x", "nl4i/2/01330600", MetricType.Long)]
            NameConflictOverwrite
        }

        /// <summary>
        /// The WebSocket connection close status codes as defined in
        /// https://tools.ietf.org/html/rfc6455#section-11.7 and
        /// http://www.iana.org/assignments/websocket/websocket.xml#close-code-number
        /// </summary>
        public enum Rfc6455CloseStatusCode
        {
            /// <summary>
            /// Indicates a normal closure, meaning that the purpose for
            /// which the connection was established has been fulfilled.
            /// </summary>
            NormalClosure = 1000,

            /// <summary>
            /// Indicates that an endpoint is "going away", such as a server
            /// going down or a browser having navigated away from a page.
            /// </summary>
            GoingAway = 1001,

            /// <summary>
            /// Indicates that an endpoint is terminating the connection due
            /// to a protocol error.
            /// </summary>
            ProtocolError = 1002,

            /// <summary>
            /// Indicates that an endpoint is terminating the connection
            /// because it has received a type of data it cannot accept (e.g.
            /// an endpoint that understands only text data MAY send this if
            /// it receives a binary message).
            /// </summary>
            NotAcceptableData = 1003,

            /// <summary>
            /// Indicates that an endpoint is terminating the connection
            /// because it has received a message that is too large.
            /// </summary>
            TooLargeFrame = 1009,

            /// <summary>
            /// Indicates that an endpoint is terminating the connection 
            /// because it has received data within a message that was not
            /// consistent with the type of the message (e.g., non-UTF-8 
            /// [http://tools.ietf.org/html/rfc3629] data within a text
            /// message).
            /// </summary>
            InvalidUTF8 = 1007,

            /// <summary>
            /// Indicates that an endpoint is terminating the connection
            /// because it has received a message that violates its policy.
            /// This is a generic status code that can be returned when there 
            /// is no other more suitable status code (e.g. Unacceptable or 
            /// too big) or if there is a need to hide specific details 
            /// about the policy.
            /// </summary>
            ViolatePolicy = 1008,

            /// <summary>
            /// Indicates that an endpoint (client) is terminating the 
            /// connection because it has expected the server to negotiate one
            /// or more extension, but the server didn't return them in the response
            /// message of the WebSocket handshake.  The list of extensions which
            /// are needed SHOULD appear in the /reason/ part of the Close frame.
            /// Note that this status code is not used by the server, because it
            /// can fail the WebSocket handshake instead.
            /// </summary>
            ExtensionNotMatch = 1010,

            /// <summary>
            /// Indicates that a server is terminating the connection because
            /// it encountered an unexpected condition that prevented it from
            /// fulfilling the request.
            /// </summary>
            UnexpectedCondition = 1011,

            /// <summary>
            /// Indicates that no status code was provided even though one was
            /// expected.
            /// </summary>
            NoStatusCode = 1005
        }

        /// <summary>
        /// Members that add Pivots.ScanSource as a dimension type can be split by scan source. The
        /// rest report without that dimension.
        /// </summary>
        [Predefined(Predefined.Coral, Predefined.Title)]
        public enum Schedules
        {
            /// <summary>
            /// Several members carry the ScanSource dimension type. Adding the dimension to a
            /// member that lacks it changes how that member is reported.
            /// </summary>
            [MinervaMetric("298elpgk", "e9pq/2/01330600", MetricType.Long, DimensionTypes = new[] { typeof(Pivots.ScanSource) })]
            BackupDeepScanStarted,
            [MinervaMetric("298elpgk", "e9pq/2/01330600", MetricType.Long)]
            BackupRecordCreated,
            [MinervaMetric("298elpgk", "e9pq/2/01330600", MetricType.Long, DimensionTypes = new[] { typeof(Pivots.ScanSource) })]
            BackupScanEmpty,
            [MinervaMetric("298elpgk", "e9pq/2/01330600", MetricType.Long, DimensionTypes = new[] { typeof(Pivots.ScanSource) })]
            BackupScanStarted,
            [MinervaMetric("298elpgk", "e9pq/2/01330600", MetricType.Long)]
            DeduplicationSelected,
            [MinervaMetric("298elpgk", "e9pq/2/01330600", MetricType.Long)]
            DeepEnumerationTime,
            [MinervaMetric("298elpgk", "e9pq/2/01330600", MetricType.Long)]
            EnumerationAccessError,
            [MinervaMetric("298elpgk", "e9pq/2/01330600", MetricType.Long)]
            EnumerationFailed,
            [MinervaMetric("298elpgk", "e9pq/2/01330600", MetricType.Long)]
            EnumerationNotFound,
            [MinervaMetric("298elpgk", "e9pq/2/01330600", MetricType.Long)]
            EnumerationTime,
            [MinervaMetric("298elpgk", "e9pq/2/01330600", MetricType.Long, DimensionTypes = new[] { typeof(Pivots.ScanSource) })]
            FilesScanned,
            [MinervaMetric("298elpgk", "e9pq/2/01330600", MetricType.Long)]
            NumofHardError,
            [MinervaMetric("298elpgk", "e9pq/2/01330600", MetricType.Long)]
            NumOfSoftError
        }

        /// <summary>
        /// All four members share one group and key, so they differ only by member name.
        /// </summary>
        [Predefined(Predefined.Coral, Predefined.Title)]
        public enum SchedulesConflictResolutionToggle
        {
            [MinervaMetric("3d5kmpm5", "22wt/2/03330400", MetricType.Long)]
            AskAgain,
            [MinervaMetric("3d5kmpm5", "22wt/2/03330400", MetricType.Long)]
            Ignore,
            [MinervaMetric("3d5kmpm5", "22wt/2/03330400", MetricType.Long)]
            Replace,
            [MinervaMetric("3d5kmpm5", "22wt/2/03330400", MetricType.Long)]
            SaveAsNew
        }

        /// <summary>
        /// Members are implicitly numbered 0, 1 and 2 in declaration order. Reordering them changes
        /// their numeric values.
        /// </summary>
        [Predefined(Predefined.Coral, Predefined.Title)]
        public enum Session
        {
            [MinervaMetric("vxvo1y25", "s90h/2/02330400", MetricType.Long)]
            Ping,
            /// <summary>
            /// DedupedPing carries its own Predefined attribute with Predefined.None, in addition
            /// to the one on the enum. Its two strings are the same as Ping's.
            /// </summary>
            [MinervaMetric("vxvo1y25", "s90h/2/02330400", MetricType.Long)]
            [Predefined(Predefined.None)]
            DedupedPing,
            [MinervaMetric("vxvo1y25", "s90h/2/02330400", MetricType.Long)]
            GetChangesStuck
        }

        [Predefined(Predefined.Coral, Predefined.Title)]
        public enum ShowUpsellWindow
        {
            [MinervaMetric("blny1692", "6zd4/2/033304c0", MetricType.Long)]
            Latency
        }

        [Predefined(Predefined.Coral, Predefined.Title)]
        public enum SimpleUploads
        {
            /// <summary>
            /// Count uses its own group and key strings, unlike the conflict and overwrite members
            /// below it. It also carries the ConflictResolution dimension type, matching Count in
            /// ResumableUploads.
            /// </summary>
            [MinervaMetric("bcmpy4d1", "ht6i/2/03330400", MetricType.Long, DimensionTypes = new[] { typeof(ConflictResolution) })]
            Count,
            /// <summary>
            /// These three members share one group and key. Their names match three members of
            /// ResumableUploads, but the strings differ, so the simple-upload and resumable-upload
            /// counts report separately.
            /// </summary>
            [MinervaMetric("g6jk6ae4", "po9r/2/01330600", MetricType.Long)]
            NameConflictSkip,
            [MinervaMetric("g6jk6ae4", "po9r/2/01330600", MetricType.Long)]
            NameConflictOverwrite,
            [MinervaMetric("g6jk6ae4", "po9r/2/01330600", MetricType.Long)]
            BackupUploadOverwrite
        }

        [Predefined(Predefined.Coral, Predefined.Title)]
        public enum Sqlite
        {
            /// <summary>
            /// The SqliteDllLoadErrorType dimension type lets load errors be split by error type
            /// under a single member.
            /// </summary>
            [MinervaMetric("uda8wzl0", "g9ou/2/02330460", MetricType.Long, DimensionTypes = new[] { typeof(Pivots.SqliteDllLoadErrorType) })]
            Dll3LoadError
        }

        [Predefined(Predefined.Coral, Predefined.Title)]
        public enum Startup
        {
            /// <summary>
            /// The unit is in the member name. Values reported here are expected to be seconds.
            /// </summary>
            [MinervaMetric("ki14tvcq", "mu5l/2/02330460", MetricType.Long)]
            ColdTime,
            [MinervaMetric("ki14tvcq", "mu5l/2/02330460", MetricType.Long)]
            ColdBootGetChangesInSeconds,
            [MinervaMetric("ki14tvcq", "mu5l/2/02330460", MetricType.Long)]
            Time,
            [MinervaMetric("ki14tvcq", "mu5l/2/02330460", MetricType.Long)]
            WarmBootGetChangesInSeconds,
            [MinervaMetric("ki14tvcq", "mu5l/2/02330460", MetricType.Long)]
            HarddriveColdBootGetChangesInSeconds,
            [MinervaMetric("ki14tvcq", "mu5l/2/02330460", MetricType.Long)]
            HarddriveWarmBootGetChangesInSeconds,
            [MinervaMetric("ki14tvcq", "mu5l/2/02330460", MetricType.Long)]
            MemoryColdBootGetChangesInSeconds,
            [MinervaMetric("ki14tvcq", "mu5l/2/02330460", MetricType.Long)]
            MemoryWarmBootGetChangesInSeconds,
            [MinervaMetric("ki14tvcq", "mu5l/2/02330460", MetricType.Long)]
            StartOnStartup,
            [MinervaMetric("ki14tvcq", "mu5l/2/02330460", MetricType.Long)]
            UpdateDesktopShortcut,
            [MinervaMetric("ki14tvcq", "mu5l/2/02330460", MetricType.Long)]
            LoginSuccess,
            [MinervaMetric("ki14tvcq", "mu5l/2/02330460", MetricType.Long)]
            LoginAbandoned,
            [MinervaMetric("ki14tvcq", "mu5l/2/02330460", MetricType.Long)]
            SignOut
        }
    }
}
