/*
 * Keeps a local SQLite copy of cloud drive nodes and answers tree, path, content and size
 * questions from it. Incoming change records pass through SaveNodeChanges, which filters and
 * converts them to Node objects and hands them to InternalNodesSave inside a write transaction.
 * That method writes parent links, covers, image and video rows first and the nodes table last,
 * and only then publishes the batch on NodeChanged. Most reads pass a query lambda and a caller
 * name to Read, and schema upgrades run one version step per MigrateDatabase call up to version
 * 11.
 */
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Text;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using SQLite;

namespace Amazon.CloudDrive.Database.CloudDrive
{
    public class CloudDriveDatabase : BaseDatabase, ICloudDriveDatabase
    {
        /// <summary>
        /// File name handed to the customer object to build the per-customer database file when no
        /// explicit path is given.
        /// </summary>
        public const string DatabaseName = "cloud.db";

        /// <summary>
        /// Receives each batch InternalNodesSave has fully written, after the nodes table insert
        /// succeeds; subscribers get the same list that was saved.
        /// </summary>
        private readonly Subject<IList<Node>> _nodeChanged;
        /// <summary>
        /// Holds the root node after its first successful lookup; it stays null while no root row
        /// exists, so the lookup repeats.
        /// </summary>
        private Node _rootNodeCache;

        /// <summary>
        /// The two null checks come first, so a bad argument throws before any path is built or any
        /// directory is created.
        /// </summary>
        public CloudDriveDatabase(ICustomerInfo customer, IAppInfo appInfo, string databasePath = null)
        {
            if (customer == null) throw new ArgumentNullException("customer", "[NullGuard] customer is null.");
            if (appInfo == null) throw new ArgumentNullException("appInfo", "[NullGuard] appInfo is null.");
            _nodeChanged = new Subject<IList<Node>>();

            // A null, empty or whitespace path falls back to the app's storage folder plus a file
            // name derived from the customer and DatabaseName.
            if (string.IsNullOrWhiteSpace(databasePath))
            {
                databasePath = Path.Combine(appInfo.DatabaseStoragePath, customer.GetCustomerDatabaseFileName(DatabaseName));
            }

            // The in-memory marker is not a file path, so no parent folder is made for it; for
            // real paths the containing folder is created, and this is harmless when it already
            // exists.
            if (databasePath != InMemoryDatabase)
            {
                Directory.GetParent(databasePath).Create();
            }

            // ReadWrite together with Create opens an existing file or creates a new one, which
            // makes a first run and later runs use the same code path.
            Init(databasePath, appInfo, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
        }

        /// <summary>
        /// Exposed only as IObservable, so callers can subscribe but cannot push values into the
        /// subject.
        /// </summary>
        public IObservable<IList<Node>> NodeChanged { get { return _nodeChanged; } }

        public DateTimeOffset? LastSessionPingReported
        {
            get
            {
                // default(DateTimeOffset) is the "never set" marker: a stored default or a missing
                // setting both read back as null.
                var v = GetSetting(default(DateTimeOffset), "LastSessionPingReported");
                if (v == default(DateTimeOffset)) return null;
                return v;
            }
            // Assigning null stores default(DateTimeOffset), which the getter turns back into
            // null, so null survives a round trip.
            set { SaveSetting(value.GetValueOrDefault(), "LastSessionPingReported"); }
        }

        public DateTimeOffset? LastGetChangesCompleted
        {
            get
            {
                // Same sentinel scheme as LastSessionPingReported: the default value reads as
                // null.
                var v = GetSetting(default(DateTimeOffset), "LastGetChangesCompleted");
                if (v == default(DateTimeOffset)) return null;
                return v;
            }
            set { SaveSetting(value.GetValueOrDefault(), "LastGetChangesCompleted"); }
        }

        /// <summary>
        /// Stored as text; assigning null saves an empty string because ToString on an empty
        /// Nullable gives "", and the getter maps empty or unparseable text to null. For example
        /// 00:01:30 is saved as "00:01:30" and parses back to ninety seconds.
        /// </summary>
        [CanBeNull]
        public TimeSpan? GetChangesColdBootTime
        {
            get
            {
                var s = GetSetting("", "GetChangesColdBootTime");
                if (string.IsNullOrEmpty(s)) return null;
                TimeSpan result;
                if (TimeSpan.TryParse(s, out result))
                {
                    return result;
                }
                return null;
            }
            set { SaveSetting(value.ToString(), "GetChangesColdBootTime"); }
        }

        [CanBeNull]
        public Node GetNodeByNodeId(string nodeId)
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");

            var item = Read(
                conn =>
                conn.Table<Node>()
                    .Where(x => x.NodeId == nodeId)
                    .FirstOrDefault(),
                caller: "GetNodeByNodeId");
            return item;
        }

        /// <summary>
        /// True when nodeId itself or any node above it in the parent chain appears in
        /// parentNodeIds. For a chain C under B under A, ContainsNode("C", "A") collects C, B and
        /// A, counts one match and returns true; ContainsNode("C", "C") is also true, because the
        /// start node is part of the set.
        /// </summary>
        public bool ContainsNode(string nodeId, params string[] parentNodeIds)
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
            if (parentNodeIds == null) throw new ArgumentNullException("parentNodeIds", "[NullGuard] parentNodeIds is null.");

            // Ids go straight into the SQL text, so each single quote is doubled; an id o'k
            // becomes 'o''k' inside the in (...) list.
            var idsList = string.Join("','", parentNodeIds.Select(id => id?.Replace("'", "''")));
            // The recursive query starts from the bound node id and keeps adding each row's parent
            // ids, walking upward until no parent link remains. A node reachable through several
            // parents can appear more than once, which only raises the count and leaves the > 0
            // result unchanged.
            var cmdQuery = @"with recursive selected_nodes(node_id) as (
    select ?
    union all select p.node_parent_id
    from node_parents p
        join selected_nodes r on p.node_id = r.node_id
)
select count(*) from selected_nodes
where node_id in ('" + idsList + "')";

            var isFound =
                Read(
                    conn =>
                    conn.ExecuteScalar<int>(cmdQuery, nodeId),
                    caller: "ContainsNode") > 0;

            return isFound;
        }

        /// <summary>
        /// Lists direct children of nodeId through node_parents joined to nodes, with optional
        /// status, kind and paging filters; a null or empty status turns the status filter off. The
        /// placeholders are appended in the same order their values are added to cmdParameters.
        /// </summary>
        public List<Node> GetChildNodes(string nodeId, string kind = null, [CanBeNull] string status = "AVAILABLE", int? skip = null, int? take = null)
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");

            var cmdQuery = new StringBuilder(@"select n.* from node_parents np
                inner join nodes n on np.node_id = n.id
                where np.node_parent_id = ?");

            var cmdParameters = new List<object> { nodeId };

            // Status is checked before kind because the parameter list is positional and has to
            // follow the order of the ? marks.
            if (!string.IsNullOrEmpty(status))
            {
                cmdQuery.Append(" and n.status = ?");
                cmdParameters.Add(status);
            }

            if (!string.IsNullOrEmpty(kind))
            {
                cmdQuery.Append(" and n.kind = ?");
                cmdParameters.Add(kind);
            }
            // take is an int and is written into the SQL text directly rather than bound as a
            // parameter.
            if (take != null)
            {
                cmdQuery.Append(" limit " + take.Value);

            }

            // SQLite accepts OFFSET only after a LIMIT clause, so a skip without take adds "limit
            // -1", meaning no limit. skip = 20 with no take gives " limit -1  offset 20".
            if (skip != null)
            {
                if (take == null)
                {
                    cmdQuery.Append(" limit -1 ");
                }
                cmdQuery.Append(" offset " + skip.Value);

            }

            var result = Read(conn => 
                conn.Query<Node>(cmdQuery.ToString(), cmdParameters.ToArray()),
                caller: "GetChildNodes");
            return result ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.List`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node> Amazon.CloudDrive.Database.CloudDrive.CloudDriveDatabase::GetChildNodes(System.String,System.String,System.String,System.Nullable`1<System.Int32>,System.Nullable`1<System.Int32>)' is null.");
        }

        /// <summary>
        /// Counts direct children only, one level below nodeId, and filters the same way as
        /// GetChildNodes. status must not be null, but an empty string still turns the status
        /// filter off.
        /// </summary>
        public int GetDirectChildNodeCount(string nodeId, string kind = null, string status = "AVAILABLE")
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
            if (status == null) throw new ArgumentNullException("status", "[NullGuard] status is null.");
            var cmdQuery = new StringBuilder(@"select count(*) from node_parents np
                inner join nodes n on np.node_id = n.id
                where np.node_parent_id = ?");

            var cmdParameters = new List<object> { nodeId };

            if (!string.IsNullOrEmpty(status))
            {
                cmdQuery.Append(" and n.status = ?");
                cmdParameters.Add(status);
            }

            if (!string.IsNullOrEmpty(kind))
            {
                cmdQuery.Append(" and n.kind = ?");
                cmdParameters.Add(kind);
            }

            var result = Read(conn =>
                conn.ExecuteScalar<int>(cmdQuery.ToString(), cmdParameters.ToArray()),
                caller: "GetDirectChildNodeCount");

            return result;

        }

        /// <summary>
        /// Lists nodes of any parent using the table query API; whitespace-only kind or status is
        /// ignored just like null.
        /// </summary>
        public List<Node> ListNodes(string kind = null, [CanBeNull] string status = "AVAILABLE", int? skip = null, int? take = null)
        {
            var result = Read(conn =>
                {
                    var query = conn.Table<Node>();
                    if (!string.IsNullOrWhiteSpace(kind)) query = query.Where(x => x.Kind == kind);
                    if (!string.IsNullOrWhiteSpace(status)) query = query.Where(x => x.Status == status);
                    // Skip is applied before Take, so skip = 10 with take = 5 returns rows 11 to
                    // 15 of the filtered set.
                    if (skip != null) query = query.Skip(skip.Value);
                    if (take != null) query = query.Take(take.Value);
                    return query.ToList();
                },
                caller: "ListNodes");

            return result ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.List`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node> Amazon.CloudDrive.Database.CloudDrive.CloudDriveDatabase::ListNodes(System.String,System.String,System.Nullable`1<System.Int32>,System.Nullable`1<System.Int32>)' is null.");
        }

        /// <summary>
        /// Resolves each path segment to a child folder, returning one entry per non-empty segment
        /// paired with the matching node, or null.
        /// </summary>
        public PathNodeList GetPathNodes(string path, string fromNodeId = null)
        {
            if (path == null) throw new ArgumentNullException("path", "[NullGuard] path is null.");

            // A null or empty fromNodeId starts from the root; an unknown fromNodeId gives null
            // here, and every segment is then recorded with null.
            Node current = string.IsNullOrEmpty(fromNodeId) ? GetRootNode() : GetNodeByNodeId(fromNodeId);
            var result = new PathNodeList();
            // Empty entries are dropped, so "/Photos//2020/" yields only the segments "Photos" and
            // "2020".
            foreach (var pathSegment in path.Split(PathEx.PathSeparatorChars, StringSplitOptions.RemoveEmptyEntries))
            {
                if (current != null)
                {
                    // Only folders are searched, and the segment is compared to the node's local
                    // name with an exact, case-sensitive match; a file with that name never
                    // matches.
                    current = GetChildFolders(current.NodeId).Where(x => x.Name.GetLocalName() == pathSegment).FirstOrDefault();
                }
                // Segments are still added after a miss, so once one is not found, every later
                // segment is stored with null and the list length always equals the segment count.
                result.Add(pathSegment, current);
            }

            return result ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.CloudDrive.Model.PathNodeList Amazon.CloudDrive.Database.CloudDrive.CloudDriveDatabase::GetPathNodes(System.String,System.String)' is null.");
        }

        /// <summary>
        /// Looks up a parent of the node whose kind is FOLDER, ignoring parents of other kinds;
        /// with several folder parents, limit 1 keeps just one row.
        /// </summary>
        [CanBeNull]
        public Node GetParentFolder(string childNodeId)
        {
            if (childNodeId == null) throw new ArgumentNullException("childNodeId", "[NullGuard] childNodeId is null.");

            var cmdQuery = @"select parent_record.* from node_parents np
                            inner join nodes parent_record on parent_record.id = np.node_parent_id
                            where np.node_id = ?
                            AND parent_record.kind = 'FOLDER'
                            limit 1";

            var parent = Read(conn => conn.Query<Node>(cmdQuery, childNodeId).FirstOrDefault(),
                caller: "GetParentFolder");

            return parent;
        }

        [CanBeNull]
        public Node GetNodeByNameAndParentIfExists(string name, string parentNodeId, string nodeKind)
        {
            if (name == null) throw new ArgumentNullException("name", "[NullGuard] name is null.");
            if (parentNodeId == null) throw new ArgumentNullException("parentNodeId", "[NullGuard] parentNodeId is null.");
            if (nodeKind == null) throw new ArgumentNullException("nodeKind", "[NullGuard] nodeKind is null.");

            // Only AVAILABLE nodes count, so a trashed node with the same name and parent is not
            // returned.
            var cmdQuery = @"select n.* from nodes n
                            inner join node_parents np on n.id = np.node_id
                            where n.name = ? COLLATE NOCASE
                            AND n.kind = ?
                            AND np.node_parent_id = ?
                            AND n.status = ?";

            // The store's names are not case-sensitive: "A.jpg" and "a.jpg" are one name there.
            var queryParams = new List<object> { name, nodeKind, parentNodeId, "AVAILABLE" };

            var result =
                Read(
                    conn =>
                    conn.Query<Node>(
                        cmdQuery,
                        queryParams.ToArray()),
                    caller: "GetNodeByNameAndParentIfExists");

            // Records an expectation that at most one active match exists; the first row is
            // returned whether or not that holds.
            Assume.AreEqual(result.Count <= 1, true, "result.Count", "Should not have more than one active node with a given name and parent ID");

            var node = result.FirstOrDefault();

            if (node == null) return null;

            return node;
        }

        /// <summary>
        /// Counts only AVAILABLE nodes, so content that survives only in trashed or purged rows
        /// yields false.
        /// </summary>
        public bool NodeExistsWithMd5(string md5)
        {
            if (md5 == null) throw new ArgumentNullException("md5", "[NullGuard] md5 is null.");

            return
                Read(
                    conn =>
                    conn.ExecuteScalar<int>("select count(*) from nodes where content_md5 = ? and status = ?", md5, "AVAILABLE") > 0,
                    caller: "NodeExistsWithMd5");
        }

        [CanBeNull]
        public Node GetNodeByMd5(string md5)
        {
            if (md5 == null) throw new ArgumentNullException("md5", "[NullGuard] md5 is null.");

            return
                Read(
                    conn =>
                    conn.Query<Node>("select * from nodes where content_md5 = ? and status = ?", md5, "AVAILABLE").FirstOrDefault(),
                    caller: "GetNodeByMd5");
        }

        /// <summary>
        /// Lazily caches the root; while GetRootNode returns null, the cache stays empty and each
        /// access queries again.
        /// </summary>
        public Node RootNode { get { return _rootNodeCache ?? (_rootNodeCache = GetRootNode()); } }

        /// <summary>
        /// Skips the query once the root has been cached; otherwise checks for any row flagged as
        /// root.
        /// </summary>
        public bool HasRootNode
        {
            get
            {
                return _rootNodeCache != null || Read(conn => conn.Table<Node>().Where(x => x.IsRoot).Any(), caller: "HasRootNode");
            }
        }

        /// <summary>
        /// Returns the first row flagged as root, or null when the table holds none.
        /// </summary>
        protected Node GetRootNode()
        {
            var item = Read(
                conn =>
                conn
                    .Table<Node>()
                    .Where(x => x.IsRoot)
                    .FirstOrDefault(),
                    caller: "GetRootNode");
            return item;
        }

        /// <summary>
        /// Wraps one node in an array so single and batch saves share the same transactional path.
        /// </summary>
        public bool SaveNode(Node node)
        {
            if (node == null) throw new ArgumentNullException("node", "[NullGuard] node is null.");

            return SaveNode(new[] { node });
        }

        /// <summary>
        /// An empty list returns true without writing anything, so NodeChanged does not fire for
        /// it.
        /// </summary>
        public bool SaveNode(IList<Node> nodes)
        {
            if (nodes == null) throw new ArgumentNullException("nodes", "[NullGuard] nodes is null.");

            if (nodes.Count < 1)
            {
                return true;
            }

            return TransactionWrite(conn => InternalNodesSave(conn, nodes), caller: "SaveNode");
        }

        /// <summary>
        /// Stored as a plain string setting; null is returned when it has never been saved.
        /// </summary>
        public string GetChangesCheckpoint
        {
            get { return GetSetting<string>(null, "GetChangesCheckpoint"); }
            set
            {
                SaveSetting<string>(value, "GetChangesCheckpoint");
            }
        }

        /// <summary>
        /// Delegates to GetChildNodes with kind FOLDER and the default AVAILABLE status, so trashed
        /// folders are left out.
        /// </summary>
        public IEnumerable<Node> GetChildFolders(string nodeId)
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");

            return GetChildNodes(nodeId, "FOLDER") ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node> Amazon.CloudDrive.Database.CloudDrive.CloudDriveDatabase::GetChildFolders(System.String)' is null.");
        }

        /// <summary>
        /// Same as GetChildFolders but for kind FILE, again limited to AVAILABLE nodes.
        /// </summary>
        public IEnumerable<Node> GetChildFiles(string nodeId)
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");

            return GetChildNodes(nodeId, "FILE") ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node> Amazon.CloudDrive.Database.CloudDrive.CloudDriveDatabase::GetChildFiles(System.String)' is null.");
        }

        /// <summary>
        /// Returns the cover rows whose NodeId is the given album node id.
        /// </summary>
        public IEnumerable<NodeCoverRecord> GetCovers(string albumNodeId)
        {
            if (albumNodeId == null) throw new ArgumentNullException("albumNodeId", "[NullGuard] albumNodeId is null.");
            return Read(
                conn =>
                conn.Table<NodeCoverRecord>().Where(x => x.NodeId == albumNodeId)) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Database.CloudDrive.NodeCoverRecord> Amazon.CloudDrive.Database.CloudDrive.CloudDriveDatabase::GetCovers(System.String)' is null.");
        }

        /// <summary>
        /// The left join keeps every VISUAL_COLLECTION node, and the "node_covers.node_id is null"
        /// test keeps just those with no cover row at all; only their node ids are returned.
        /// </summary>
        public IEnumerable<string> GetNodesWithNoCovers()
        {
            return Read(conn => conn.Query<Node>(@"select * from nodes
	                                  left join node_covers
	                                  on node_covers.node_id = nodes.id
                                   where nodes.kind = 'VISUAL_COLLECTION'
                                   and node_covers.node_id is null")).Select(n => n.NodeId) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerable`1<System.String> Amazon.CloudDrive.Database.CloudDrive.CloudDriveDatabase::GetNodesWithNoCovers()' is null.");
        }

        /// <summary>
        /// Target schema version; MigrateDatabase steps the stored version toward this value.
        /// </summary>
        protected override int LatestDatabaseVersion { get { return 11; } }

        /// <summary>
        /// Each case runs one upgrade step through migrate, and its lambda returns the version the
        /// database has reached.
        /// </summary>
        protected override void MigrateDatabase(int fromVersion, Action<Func<SQLiteConnection, int>> migrate)
        {
            switch (fromVersion)
            {
                // A fresh database gets every table from the current mappings and jumps straight
                // to LatestDatabaseVersion, because the new tables already have all later columns
                // and indexes.
                case 0: //Version 0 to 1
                    migrate(conn =>
                    {
                        conn.CreateTable<Node>();
                        conn.CreateTable<NodeParentRecord>();
                        conn.CreateTable<NodeImageRecord>();
                        conn.CreateTable<NodeVideoRecord>();
                        conn.CreateTable<NodeCoverRecord>();
                        conn.CreateTable<SettingRecord>();
                        return LatestDatabaseVersion;
                    });
                    break;
                case 1: //Version 1 to 2
                    migrate(conn =>
                    {
                        conn.Execute("CREATE INDEX IX_md5 ON nodes (content_md5);");
                        return 2;
                    });
                    break;
                // A step that changes nothing and only moves the version number forward.
                case 2: //Version 2 to 3
                    migrate(conn =>
                        {
                            return 3;
                        }
                        );
                    break;
                case 3: //Version 3 to 4
                    migrate(conn =>
                        {
                            // The table name comes from the Node mapping so the statement follows
                            // the mapped name.
                            conn.Execute("alter table " + conn.GetMapping(typeof(Node)).TableName + " add column purge_reason varchar");
                            return 4;
                        }
                        );
                    break;
                case 4: //Version 4 to 5
                    migrate(conn =>
                        {
                            conn.Execute("drop table if exists node_properties");
                            return 5;
                        }
                        );
                    break;
                case 5: //Version 5 to 6
                    migrate(conn =>
                        {
                            conn.Execute("alter table " + conn.GetMapping(typeof(Node)).TableName + " add column protectedFolder integer");
                            // Rows that existed before the column was added get 0 instead of null.
                            conn.Execute("update " + conn.GetMapping(typeof(Node)).TableName + " set protectedFolder = 0");
                            return 6;
                        }
                        );
                    break;
                case 6: //Version 6 to 7
                    migrate(conn =>
                    {
                        conn.Execute("create index if not exists ix_node_by_name_and_parent on nodes(id, name, status)");
                        return 7;
                    });
                    break;


                // Creates the cover table for databases that were at version 7.
                case 7: //Version 7 to 8
                    {
                        migrate(conn =>
                        {
                            conn.CreateTable<NodeCoverRecord>();
                            return 8;
                        });
                        break;

                    }

                case 8: //Version 8 to 9
                    migrate(conn =>
                    {
                        conn.Execute("alter table " + conn.GetMapping(typeof(Node)).TableName + " add column childAssetTypeInfo varchar");
                        conn.Execute("alter table " + conn.GetMapping(typeof(Node)).TableName + " add column assetType varchar");
                        return 9;
                    });
                    break;

                case 9: //Version 9 to 10
                    {
                        migrate(conn =>
                        {
                            // The default of 0 fills the new column for existing rows in the same
                            // statement.
                            conn.Execute("alter table " + conn.GetMapping(typeof(Node)).TableName + " add column hidden integer default 0");
                            return 10;
                        });
                        break;
                    }

                // Rebuilds node_image and node_video by creating a new table, copying over only
                // the listed columns, dropping the old table and renaming the new one, which
                // removes every other column. node_labels is dropped outright.
                case 10: //Version 10 to 11
                    migrate(conn =>
                    {
                        var block = @"
                            CREATE TABLE node_image_X (
                                node_id varchar primary key not null,
                                height integer,
                                width integer
                            );

                            INSERT INTO node_image_X
                                (node_id, height, width)
                            SELECT node_id, height, width
                            FROM node_image;

                            DROP TABLE node_image;

                            ALTER TABLE node_image_X RENAME TO node_image;


                            CREATE TABLE node_video_X (
                                node_id varchar primary key not null
                            );

                            INSERT INTO node_video_X
                                (node_id)
                            SELECT node_id
                            FROM node_video;

                            DROP TABLE node_video;

                            ALTER TABLE node_video_X RENAME TO node_video;


                            DROP TABLE node_labels
                        ";

                        // The block is split on semicolons and each piece runs as its own Execute
                        // call, so every statement gets its own call. The last piece has no
                        // trailing semicolon, so no empty fragment is produced.
                        block
                            .Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                            .ForEach(statement =>
                            {
                                conn.Execute(statement);
                            });

                        return 11;
                    });
                    break;
            }

        }

        /// <summary>
        /// Runs the column check for the same six record types that the version 0 step creates.
        /// </summary>
        protected override void EnsureSchemaMatchesAfterMigration(SQLiteConnection conn)
        {
            EnsureColumnsMatch<Node>(conn);
            EnsureColumnsMatch<NodeParentRecord>(conn);
            EnsureColumnsMatch<NodeImageRecord>(conn);
            EnsureColumnsMatch<NodeVideoRecord>(conn);
            EnsureColumnsMatch<NodeCoverRecord>(conn);
            EnsureColumnsMatch<SettingRecord>(conn);
        }


        /// <summary>
        /// Filters raw change records, converts the rest to Node objects and saves them in one
        /// transaction. If every record is filtered out, the empty list still goes through
        /// InternalNodesSave, and NodeChanged then receives an empty batch.
        /// </summary>
        public bool SaveNodeChanges(IList<JObject> changes, bool coldBoot)
        {
            if (changes == null) throw new ArgumentNullException("changes", "[NullGuard] changes is null.");

            if (changes.Count < 1)
            {
                return true;
            }

            var databaseChanges =
                changes
                .Where(change =>
                {
                    var kind = (string)change["kind"];
                    // ASSET records are kept only when assetProperties.assetType is LIVE_VIDEO; an
                    // asset of any other type, or with no asset type at all, is dropped.
                    if (kind == "ASSET")
                    {
                        var assetType = change["assetProperties"]?["assetType"];
                        if (assetType == null || (string)assetType != "LIVE_VIDEO")
                        {
                            return false;
                        }
                    }
                    var status = (string)change["status"];
                    // Trashed and purged records are dropped only on a cold boot. On an
                    // incremental sync they are kept so that existing rows take on the new status.
                    if (coldBoot && status != null && (status == "TRASH" || status == "PURGED"))
                    {
                        //Throw out purged nodes on a full sync. There's no point
                        //in having them in our database at all.
                        return false;
                    }
                    return true;
                })
                .Select(change => change.ToObject<Node>()).ToList();

            // Conversion uses Json.NET's ToObject, so Node's JSON mapping decides which fields are
            // filled.
            return TransactionWrite(conn => InternalNodesSave(conn, databaseChanges), caller: "SaveNodeChanges");
        }

        /// <summary>
        /// Writes everything in the batch on the caller's connection, which TransactionWrite
        /// supplies. The child tables go first and the nodes table last, and it returns false at
        /// the first insert whose row count falls short. Nothing is published unless the final
        /// nodes insert succeeds.
        /// </summary>
        private bool InternalNodesSave(SQLiteConnection conn, IList<Node> nodes)
        {
            // Builds a quoted, escaped id list for the delete statements; ids A and B become
            // 'A','B'.
            var nodeIdsList = "'" + string.Join("','", nodes.Select(n => n.NodeId?.Replace("'", "''"))) + "'";

            var result = true;

            // Cache parents
            var nodeParents =
                                    nodes.SelectMany(n => n.Parents, (n, p) => new NodeParentRecord { NodeId = n.NodeId, ParentNodeId = p }).ToList();

            // Parent rows for the batch are replaced only when the batch has at least one parent
            // link; with none, existing parent rows stay as they are. Nodes A with parents P1 and
            // P2 plus B with parent P3 give three rows, which must all insert for the step to
            // pass.
            if (nodeParents.Count > 0)
            {
                conn.Execute("delete from node_parents where node_id in (" + nodeIdsList + ")");
                // The last InsertAll argument is false because the work already runs inside the
                // surrounding transaction.
                result = conn.InsertAll(nodeParents, "OR REPLACE", false) == nodeParents.Count;
            }

            if (!result) return false;

            // Cover rows are built only for nodes that have collection properties, one row per
            // cover, and are replaced with the same delete-then-insert pattern.
            var nodeCovers = nodes.Where(n => n.CollectionProperties != null)
                                    .SelectMany(n => n.CollectionProperties.Covers, (n, c) => new NodeCoverRecord { NodeId = n.NodeId, CoverNodeId = c.Id, OwnerId = c.OwnerId }).ToList();
            if (nodeCovers.Count > 0)
            {
                conn.Execute("delete from node_covers where node_id in (" + nodeIdsList + ")");
                result = conn.InsertAll(nodeCovers, "OR REPLACE", false) == nodeCovers.Count;
            }

            if (!result) return false;

            // Each image record is stamped with its node's id before insert; with no delete step,
            // a node saved without an image keeps whatever image row it already had.
            var images = nodes.Select(n =>
                {
                    var x = n.ContentProperties?.Image;
                    if (x != null)
                    {
                        x.NodeId = n.NodeId;
                    }
                    return x;
                }).Where(i => i != null).ToList();
            // Insert-or-replace keyed on node_id, the primary key since version 11, overwrites a
            // node's previous image row.
            if (images.Count > 0)
            {
                result = conn.InsertAll(images, "OR REPLACE", false) == images.Count;
            }
            if (!result) return false;

            var videos = nodes.Select(n =>
            {
                var x = n.ContentProperties?.Video;
                if (x != null)
                {
                    x.NodeId = n.NodeId;
                }
                return x;
            }).Where(i => i != null).ToList();
            if (videos.Count > 0)
            {
                result = conn.InsertAll(videos, "OR REPLACE", false) == videos.Count;
            }
            if (!result) return false;

            // Nodes are written last, so a failure in an earlier table returns false before the
            // nodes table is touched.
            result = conn.InsertAll(nodes, "OR REPLACE", false) == nodes.Count;
            if (result)
            {
                // Subscribers are notified only after every table in the batch was written
                // successfully.
                _nodeChanged.OnNext(nodes);
            }

            return result;
        }

        /// <summary>
        /// Returns the first image row for the node id, or null when it has none.
        /// </summary>
        [CanBeNull]
        public NodeImageRecord GetImageRecord(string nodeId)
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");

            return Read(
                    conn =>
                    conn.Table<NodeImageRecord>().Where(nr => nr.NodeId == nodeId))
                   .FirstOrDefault();
        }

        /// <summary>
        /// ExecuteScalar&lt;int&gt; gives 0 when the query finds no row, so the result is true only
        /// when a video row exists for a node whose creator matches the value in the query.
        /// </summary>
        public bool HasVideoNodes()
        {
            return Read(
                conn =>
                conn.ExecuteScalar<int>(@"select 1 from node_video as v
                                   inner join nodes as n
	                                  on v.node_id = n.id
                                   where
	                                  n.createdBy = 'CloudDriveDesktop'
                                   limit 1")
                    ) == 1;
        }

        /// <summary>
        /// Clears each table, settings included, with its own Write call, so the checkpoint and
        /// stored timestamps disappear along with the nodes.
        /// </summary>
        public void DeleteAll()
        {
            Write(conn => conn.DeleteAll<Node>(), caller: "DeleteAll");
            Write(conn => conn.DeleteAll<NodeParentRecord>(), caller: "DeleteAll");
            Write(conn => conn.DeleteAll<NodeImageRecord>(), caller: "DeleteAll");
            Write(conn => conn.DeleteAll<NodeVideoRecord>(), caller: "DeleteAll");
            Write(conn => conn.DeleteAll<NodeCoverRecord>(), caller: "DeleteAll");
            Write(conn => conn.DeleteAll<SettingRecord>(), caller: "DeleteAll");
        }

        /// <summary>
        /// True when at least one FILE has a content type outside image/ and video/.
        /// </summary>
        public bool HasNonMediaFiles()
        {
            // In SQL, NOT LIKE on a NULL content_type is not true, so files with no content type
            // are not counted here.
            const string query = @"
                select 1
                from nodes
                where
                    kind = 'FILE'
                    and content_type not like 'image/%'
                    and content_type not like 'video/%'
                limit 1
                ;
            ";

            var result =
                Read(
                    conn =>
                    conn.ExecuteScalar<int>(query) == 1,
                    caller: "HasNonMediaFiles");

            return result;
        }

        /// <summary>
        /// Returns one row of four totals over AVAILABLE files. Two images of 100 and 300 bytes
        /// plus one video of 1000 bytes give photosCount 2, photosBytes 400, videosCount 1 and
        /// videosBytes 1000. The column aliases are the names Query&lt;CloudStatsValue&gt; maps by.
        /// </summary>
        private static readonly string StatsQuery = @"select
                                                            sum(case when n.content_type like ""image/%"" then 1 else 0 end) as photosCount,
                                                            sum(case when n.content_type like ""image/%"" then n.content_size else 0 end) as photosBytes,
                                                            sum(case when n.content_type like ""video/%"" then 1 else 0 end) as videosCount,
                                                            sum(case when n.content_type like ""video/%"" then n.content_size else 0 end) as videosBytes
                                                        from nodes n where n.status = ""AVAILABLE"" and n.kind = ""FILE""";

        /// <summary>
        /// An aggregate query without group by returns one row, which SingleOrDefault takes.
        /// </summary>
        public CloudStatsValue GetStats()
        {
            return Read(conn => conn.Query<CloudStatsValue>(StatsQuery)).SingleOrDefault();
        }

        /// <summary>
        /// Unlike GetChildNodes, status defaults to null here, so with no arguments every node is
        /// counted, trashed ones included. kind FILE and status AVAILABLE produce "... where 1 = 1
        /// and kind = ? and status = ?" with parameters FILE and AVAILABLE.
        /// </summary>
        public int GetNodesCount(string kind = null, string status = null)
        {
            var queryBuilder = new StringBuilder(GetNodesCountBaseQuery);
            var queryParams = new List<object>();
            if (!string.IsNullOrEmpty(kind))
            {
                queryBuilder.Append(" and kind = ?");
                queryParams.Add(kind);
            }
            if (!string.IsNullOrEmpty(status))
            {
                queryBuilder.Append(" and status = ?");
                queryParams.Add(status);
            }
            return Read(conn => conn.ExecuteScalar<int>(queryBuilder.ToString(), queryParams.ToArray()));
        }

        /// <summary>
        /// "1 = 1" is always true, so every optional filter can simply append " and ...".
        /// </summary>
        const string GetNodesCountBaseQuery = "select count(*) from nodes where 1 = 1";

        /// <summary>
        /// Walks downward from the bound node through node_parents to gather it and all
        /// descendants, then sums and counts the AVAILABLE FILE and ASSET nodes among them. Using
        /// "in all_children" counts a node reached along two paths only once. The status filter
        /// applies only to the counted rows, so descendants below a trashed folder are still
        /// reached.
        /// </summary>
        private static readonly string GetNodeSizeStats = @"
            with recursive all_children as (
                select ? node_id
                union all
                select np.node_id
                from node_parents np
                    inner join all_children c on c.node_id = np.node_parent_id
            )
            select
                sum(n.content_size) as total_size,
                count(n.id) as total_count
            from nodes n
            where n.id in all_children
                and n.kind in ('FILE', 'ASSET')
                and n.status = 'AVAILABLE'
            ";

        /// <summary>
        /// For the root, every node counts as a descendant, so this version skips the tree walk and
        /// aggregates the whole table under the same kind and status filter.
        /// </summary>
        private static readonly string GetNodeSizeStatsRoot = @"
            select
                sum(n.content_size) total_size,
                count(n.id) total_count
            from nodes n
            where
                n.kind in ('FILE', 'ASSET')
                and n.status = 'AVAILABLE'
            ";

        /// <summary>
        /// The Column attributes bind total_size and total_count from the queries;
        /// QueryRunTimeInMilliseconds and NodeId are filled in afterward by GetFolderStats.
        /// </summary>
        public struct FolderStats
        {
            [Column("total_size")]
            public long Size { get; set; }

            [Column("total_count")]
            public long Count { get; set; }

            public long QueryRunTimeInMilliseconds { get; set; }

            public string NodeId { get; set; }
        }


        /// <summary>
        /// Picks the whole-table query for the root and the recursive query for any other node. The
        /// aggregate always yields one row, so First has a row to take. The measured time covers
        /// the query call and the row mapping.
        /// </summary>
        public FolderStats GetFolderStats(Node node)
        {
            if (node == null) throw new ArgumentNullException("node", "[NullGuard] node is null.");

            var watch = Stopwatch.StartNew();

            FolderStats result;

            if (node.IsRoot)
            {
                result =
                    Read(conn =>
                        conn.Query<FolderStats>(GetNodeSizeStatsRoot)).First();
            }
            else
            {
                result =
                    Read(conn =>
                        conn.Query<FolderStats>(GetNodeSizeStats, node.NodeId)).First();
            }

            watch.Stop();

            // result is a local copy of the struct, so setting these fields changes only the value
            // that is returned.
            result.QueryRunTimeInMilliseconds = watch.ElapsedMilliseconds;

            result.NodeId = node.NodeId;

            return result;
        }


    }
}
