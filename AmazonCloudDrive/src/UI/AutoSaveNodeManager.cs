/*
 * Keeps two views of auto-save items consistent under one lock: a folder tree that mirrors local
 * paths, plus a path-to-folder index, and a flat sorted observable list indexed by item id.
 * Rebuild and PutItems send each item into the tree first, which returns the placed node and every
 * folder whose aggregated status changed; the list is then patched by removing and re-adding those
 * nodes so the comparer re-sorts them. RemoveRecords removes from the tree, then from the list.
 * Items are ignored while no root exists, so Rebuild must run before incremental puts. UI
 * collections registered through Synchronize share the lock, and Clear unregisters them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// Type <c>AutoSaveNodeManager</c> is an orchestrator of related information from an auto save queue,
    /// including a tree-based hierarchy that reflects the local file system and a sorted flat list of nodes.
    /// </summary>
    public class AutoSaveNodeManager
    {
        /// <summary>
        /// Orders the flat list by UserStatus, then TargetType, then SortDate in ascending UTC
        /// ticks; two files with equal status where one has an earlier date sort with the earlier
        /// one first.
        /// </summary>
        private static readonly IComparer<AutoSaveNode> ListComparer = new ExpressionComparer<AutoSaveNode>((x, y) =>
        {
            // 1.) By UI status type, users want to see "problems" grouped at the top
            var compareStatus = x.UserStatus.CompareTo(y.UserStatus);
            if (compareStatus != 0) return compareStatus;

            // 2.) By node type, users can more easily see important files while scanning progress,
            //   they don't care about seeing the sub-ordering of folders
            var compareType = x.TargetType.CompareTo(y.TargetType);
            if (compareType != 0) return compareType;

            // 3.) By date, users generally don't care about sub-ordering within a status type
            var compareDate = x.SortDate.UtcTicks.CompareTo(y.SortDate.UtcTicks);
            return compareDate;
        });

        /// <summary>
        /// Guards the tree, both dictionaries and the list, and is also handed to the binding
        /// operations so bound views read the collections under the same lock.
        /// </summary>
        private readonly object _itemsLock = new object();

        private readonly IBindingOperations _bindingOperations;
        /// <summary>
        /// Records each collection passed to Synchronize so Desynchronize can disable every one; a
        /// collection already in the set is not enabled a second time.
        /// </summary>
        private readonly ISet<IEnumerable<AutoSaveNode>> _syncSet;

        public AutoSaveFolderNode AutoSaveItemRootNode {[CanBeNull] get; private set; }
        /// <summary>
        /// Lets a new item jump straight to its parent folder; only folders returned as the placed
        /// node are registered, so intermediate stubs created on the way stay out until a real item
        /// arrives for them, and the root is never registered.
        /// </summary>
        private readonly IDictionary<string, AutoSaveFolderNode> _autoSaveFolderNodesByPath;

        private readonly SortedObservableCollection<AutoSaveNode> _autoSaveNodeList;
        /// <summary>
        /// Only nodes that carry an Item are indexed here, matching what AddListNode admits to the
        /// list.
        /// </summary>
        private readonly IDictionary<long, AutoSaveNode> _autoSaveNodesById;

        public AutoSaveNodeManager(IBindingOperations bindingOperations)
        {
            if (bindingOperations == null) throw new ArgumentNullException(nameof(bindingOperations));

            _bindingOperations = bindingOperations;
            _syncSet = new HashSet<IEnumerable<AutoSaveNode>>();

            _autoSaveFolderNodesByPath = new Dictionary<string, AutoSaveFolderNode>();

            _autoSaveNodeList = new SortedObservableCollection<AutoSaveNode>(ListComparer);
            _autoSaveNodesById = new Dictionary<long, AutoSaveNode>();
        }


        /// <summary>
        /// Walks the sorted list and yields file nodes with Processing status, skipping folders and
        /// item-less nodes but stopping at the first file in any other status. As an iterator it
        /// takes the lock on the first MoveNext and holds it until enumeration finishes or the
        /// enumerator is disposed, so callers should not leave it half-read.
        /// </summary>
        public IEnumerable<AutoSaveNode> GetProcessingFileNodes()
        {
            lock (_itemsLock)
            {
                foreach (var node in AutoSaveNodeList)
                {
                    if (node.Item == null || node.TargetType == TargetType.Folder)
                        continue;

                    // since all user sorting should be in play, the first status that shows up
                    // as not processing will be the end of this processing sequence
                    if (node.Item.Status != TransferStatus.Processing)
                        yield break;

                    yield return node;
                }
            }
        }

        /// <summary>
        /// Clear takes its own lock and also unregisters every synchronized collection, so callers
        /// must call Synchronize again after a rebuild. A cancellation thrown inside the loop
        /// leaves the partially built tree and list in place.
        /// </summary>
        public void Rebuild(IEnumerable<AutoSaveItem> items, CancellationToken ct)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));

            Clear();

            lock (_itemsLock)
            {
                AutoSaveItemRootNode = AutoSaveFolderNode.CreateRoot();

                foreach (var item in items)
                {
                    ct.ThrowIfCancellationRequested();

                    // The root was just created under the same lock, so this cannot fail here; the
                    // check only keeps the shared path identical to PutItems.
                    if (!TryPutTreeItem(item, out AutoSaveNode newChild, out var modifiedParents))
                        continue;

                    PutListNode(newChild, modifiedParents);
                }
            }
        }

        public void PutItem(AutoSaveItem item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            // Routes through PutItems so single and batch puts share one lock acquisition and one
            // insert path.
            PutItems(item.FromSingle());
        }

        /// <summary>
        /// Items whose id already exists update their node in place; when no root exists (before
        /// Rebuild, or after Clear), each item is skipped silently.
        /// </summary>
        public void PutItems(IEnumerable<AutoSaveItem> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));

            lock (_itemsLock)
            {
                foreach (var item in items)
                {
                    if (!TryPutTreeItem(item, out AutoSaveNode newChild, out var modifiedParents))
                        continue;

                    PutListNode(newChild, modifiedParents);
                }
            }
        }

        public void RemoveRecord(IAutoSaveRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            RemoveRecords(record.FromSingle());
        }

        /// <summary>
        /// Removes each record from the tree, then from the list. A removed folder takes its whole
        /// subtree with it: a stack walk unregisters each descendant folder's path, pulls every
        /// descendant out of the list and disposes it. A file needs only its own list entry
        /// removed. Finally, the folders whose status changed are re-sorted in the list.
        /// </summary>
        public void RemoveRecords(IEnumerable<IAutoSaveRecord> records)
        {
            if (records == null) throw new ArgumentNullException(nameof(records));

            lock (_itemsLock)
            {
                foreach (var record in records)
                {
                    if (!TryRemoveTreeRecord(record, out AutoSaveNode removedItem, out var dirtyParents))
                        continue;

                    if (removedItem.TargetType == TargetType.Folder)
                    {
                        var removeStack = new Stack<AutoSaveNode>();
                        removeStack.Push(removedItem);

                        while (removeStack.Count > 0)
                        {
                            var node = removeStack.Pop();

                            if (node is AutoSaveFolderNode folderNode)
                            {
                                _autoSaveFolderNodesByPath.Remove(folderNode.FullPath);

                                foreach (var child in folderNode.Children)
                                {
                                    removeStack.Push(child);
                                }
                            }

                            RemoveListNode(node);
                            node.Dispose();
                        }
                    }
                    else
                    {
                        RemoveListNode(removedItem);
                    }

                    // Ancestors whose aggregated status changed because of the removal are
                    // re-placed in the sorted list.
                    ReconcileList(dirtyParents);
                }
            }
        }

        /// <summary>
        /// Returns 0 for a null sequence; otherwise counts under the lock so the list cannot change
        /// mid-count.
        /// </summary>
        public int GetCount([CanBeNull] IEnumerable<AutoSaveNode> displayNodes, Func<AutoSaveNode, bool> predicate)
        {
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));

            if (displayNodes == null)
                return 0;

            lock (_itemsLock)
            {
                return displayNodes.Count(predicate);
            }
        }

        /// <summary>
        /// Disposes only nodes present in the list, then drops the tree and both indexes. Stubs and
        /// the root never enter the list, so they are cleared here rather than disposed.
        /// Desynchronize runs after the lock is released.
        /// </summary>
        public void Clear()
        {
            lock (_itemsLock)
            {
                foreach (var node in AutoSaveNodeList)
                {
                    node.Dispose();
                }

                ClearTree();
                ClearList();
            }

            Desynchronize();
        }

        /// <summary>
        /// Registers a UI-bound collection with the binding operations using _itemsLock, so binding
        /// reads and this manager's mutations serialize on one lock.
        /// </summary>
        public void Synchronize(IEnumerable<AutoSaveNode> nodes)
        {
            if (nodes == null) throw new ArgumentNullException(nameof(nodes));

            if (_syncSet.Add(nodes))
            {
                _bindingOperations.EnableCollectionSynchronization(nodes, _itemsLock);
            }
        }

        private void Desynchronize()
        {
            foreach (var anItem in _syncSet)
            {
                _bindingOperations.DisableCollectionSynchronization(anItem);
            }

            _syncSet.Clear();
        }

        /// <summary>
        /// Lets callers run multi-step reads or writes atomically with respect to puts, removals
        /// and rebuilds.
        /// </summary>
        public void ExecuteInLock(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            lock (_itemsLock)
            {
                action();
            }
        }

        /// <summary>
        /// Reads the path index without taking _itemsLock; wrap the call in ExecuteInLock when it
        /// must agree with concurrent mutations.
        /// </summary>
        public bool TryGetFolderNode(string path, [CanBeNull] out AutoSaveFolderNode folderNode)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            return _autoSaveFolderNodesByPath.TryGetValue(path, out folderNode);
        }

        #region Tree Methods

        /// <summary>
        /// Fails only when there is no root, returning a null node and an empty parent sequence;
        /// otherwise it always places the item.
        /// </summary>
        bool TryPutTreeItem(AutoSaveItem item, out AutoSaveNode node, out IEnumerable<AutoSaveNode> modifiedParents)
        {
            node = null;

            if (AutoSaveItemRootNode == null)
            {
                modifiedParents = Enumerable.Empty<AutoSaveNode>();
                return false;
            }

            node = PutTreeItem(item, out modifiedParents);
            return true;
        }

        /// <summary>
        /// Chooses where insertion starts. If the item's directory is a registered folder, PutChild
        /// begins there. Otherwise it starts at the root, which walks the relative path tokens and
        /// creates stub folders as needed; Path.GetDirectoryName returning null for a root path
        /// also lands here. Folder results are then indexed by their item's full path.
        /// </summary>
        AutoSaveNode PutTreeItem(AutoSaveItem item, out IEnumerable<AutoSaveNode> modifiedParents)
        {
            AutoSaveNode newChild = null;
            var dirtyNodes = new List<AutoSaveNode>();

            if (Path.GetDirectoryName(item.FullPath) is string parentFolderPath &&
                _autoSaveFolderNodesByPath.TryGetValue(parentFolderPath, out AutoSaveFolderNode parentFolder))
            {
                newChild = parentFolder.PutChild(item, dirtyNodes);
            }
            else
            {
                newChild = AutoSaveItemRootNode.PutChild(item, dirtyNodes);
            }

            if (newChild.TargetType == TargetType.Folder)
            {
                var newFolder = (AutoSaveFolderNode)newChild;
                _autoSaveFolderNodesByPath[newChild.Item.FullPath] = newFolder;
            }

            modifiedParents = dirtyNodes;
            return newChild;
        }

        /// <summary>
        /// Finds the parent folder from the directory part of record.Path and removes the direct
        /// child with the record's id, disposing it. It returns false when the parent is not
        /// registered or holds no such child. A path with no directory part is treated as removal
        /// of the whole root, with no parent changes.
        /// </summary>
        public bool TryRemoveTreeRecord(IAutoSaveRecord record, [CanBeNull] out AutoSaveNode removedNode, out IEnumerable<AutoSaveNode> modifiedParents)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            if (Path.GetDirectoryName(record.Path) is String parentFolderPath)
            {
                if (_autoSaveFolderNodesByPath.TryGetValue(parentFolderPath, out AutoSaveFolderNode parentFolder))
                {
                    var dirtyNodes = new List<AutoSaveNode>();

                    if (parentFolder.RemoveChild(record.Id, out removedNode, dirtyNodes))
                    {
                        removedNode.Dispose();

                        modifiedParents = dirtyNodes;
                        return true;
                    }
                }
            }
            else
            {
                modifiedParents = Enumerable.Empty<AutoSaveNode>();

                removedNode = AutoSaveItemRootNode;
                AutoSaveItemRootNode.Dispose();

                return true;
            }

            modifiedParents = Enumerable.Empty<AutoSaveNode>();
            removedNode = null;
            return false;
        }

        /// <summary>
        /// Recursively empties child collections before dropping the root; with the root null,
        /// PutItems ignores input until the next Rebuild.
        /// </summary>
        void ClearTree()
        {
            if (AutoSaveItemRootNode != null)
            {
                AutoSaveItemRootNode.ClearChildren();
                AutoSaveItemRootNode = null;
            }

            _autoSaveFolderNodesByPath.Clear();
        }

        #endregion

        #region List Methods

        /// <summary>
        /// Exposes the sorted list for binding; it should be registered through Synchronize before
        /// a UI reads it from another thread.
        /// </summary>
        public RangeObservableCollection<AutoSaveNode> AutoSaveNodeList => _autoSaveNodeList;

        /// <summary>
        /// Reads the id index without taking _itemsLock.
        /// </summary>
        public bool TryGetAutoSaveListNode(long id, [CanBeNull] out AutoSaveNode node)
        {
            var result = _autoSaveNodesById.TryGetValue(id, out node);

            return result;
        }
        /// <summary>
        /// Nodes without an Item, such as stub folders and the root, never enter the list; the
        /// sorted collection was built with ListComparer, which determines where the node lands.
        /// </summary>
        void AddListNode(AutoSaveNode node)
        {
            if (node.Item != null)
            {
                _autoSaveNodesById[node.Item.Id] = node;
                _autoSaveNodeList.Add(node);
            }
        }

        /// <summary>
        /// Removing the node first lets an updated node re-enter at its new sorted position; if the
        /// node also appears in modifiedParents, ReconcileList finds it absent and skips it, so
        /// AddListNode adds it exactly once.
        /// </summary>
        void PutListNode(AutoSaveNode node, IEnumerable<AutoSaveNode> modifiedParents)
        {
            RemoveListNode(node);
            ReconcileList(modifiedParents);
            AddListNode(node);
        }

        /// <summary>
        /// Removes the instance stored under the id rather than the argument, so the listed object
        /// goes even when a different node object carries the same id; returns false when the id is
        /// not listed.
        /// </summary>
        bool RemoveListNode(AutoSaveNode node)
        {
            if (node.Item != null && _autoSaveNodesById.TryGetValue(node.Item.Id, out AutoSaveNode foundNode))
            {
                _autoSaveNodesById.Remove(node.Item.Id);
                _autoSaveNodeList.Remove(foundNode);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Pulls out every listed node first and only then re-adds them, so each re-enters at a
        /// position reflecting its new status. Unlisted nodes are skipped, and a node repeated in
        /// the input is removed once and re-added once.
        /// </summary>
        void ReconcileList(IEnumerable<AutoSaveNode> nodes)
        {
            var removedNodes = new List<AutoSaveNode>();
            foreach (var node in nodes)
            {
                if (RemoveListNode(node))
                    removedNodes.Add(node);
            }

            foreach (var node in removedNodes)
            {
                AddListNode(node);
            }
        }

        void ClearList()
        {
            _autoSaveNodeList.Clear();
            _autoSaveNodesById.Clear();
        }

        #endregion
    }

    /// <summary>
    /// Wraps a record with its path fields; a null RelativePath becomes empty, which PutChild
    /// treats as the root token list.
    /// </summary>
    public sealed class AutoSaveItem : RecordItem
    {
        public AutoSaveItem(IAutoSaveRecord record)
            : base(record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            ParentPath = record.ParentPath;
            RelativePath = record.RelativePath ?? string.Empty;
            RelativeParentPath = record.RelativeParentPath;
        }

        public string ParentPath { get; }

        public string RelativePath { get; }

        public string RelativeParentPath { get; }

        /// <summary>
        /// Viewable only when the base allows it and both NodeId and ParentId are non-empty;
        /// otherwise it is true only for an Errored item with NeedsPhotoLibraryPermissions, or a
        /// Skipped item (&amp;&amp; binds before ||).
        /// </summary>
        public override bool CanViewItem
        {
            get
            {
                // users can't "view" items that don't have server node IDs, unless they are skipped
                // or are waiting on photo library permissions
                if (base.CanViewItem == false || String.IsNullOrEmpty(NodeId) || String.IsNullOrEmpty(ParentId))
                    return Status == TransferStatus.Errored && ErrorCode == TransferError.NeedsPhotoLibraryPermissions || UserStatus == UserStatus.Skipped;

                return true;
            }
        }

        public override string StatusString => Status.GetDisplayString(ErrorCode, ErrorNeedsUserAttention);

        public override string StatusToolTip => Status.GetToolTip(ErrorCode);
    }

    /// <summary>
    /// A folder node holds children sorted by DefaultComparer and an aggregated status built from
    /// its children and its own item. Nodes created from tokens alone are stubs with no Item until
    /// a real folder item replaces them.
    /// </summary>
    public class AutoSaveFolderNode : AutoSaveNode
    {
        /// <summary>
        /// An empty token list denotes the root's relative path.
        /// </summary>
        private static readonly string[] _rootTokens = Array.Empty<string>();

        private const string photosLibraryExtention = ".photoslibrary";

        private readonly SortedObservableCollection<AutoSaveNode> _children = new SortedObservableCollection<AutoSaveNode>(DefaultComparer);

        /// <summary>
        /// Stubs and the root start as Completed until children are pushed; real folders start with
        /// their item's status.
        /// </summary>
        TransferStatus _folderStatus = TransferStatus.Completed;

        #region Constructors

        protected AutoSaveFolderNode(string[] relativePathTokens, AutoSaveFolderNode parent)
            : base(relativePathTokens, parent)
        {
        }

        protected AutoSaveFolderNode(AutoSaveItem item, AutoSaveFolderNode parent)
            : base(item, parent)
        {
            _folderStatus = item.Status;
        }

        public static AutoSaveFolderNode CreateRoot()
        {
            return FromTokens(_rootTokens, null);
        }

        /// <summary>
        /// A node whose last token ends in ".photoslibrary" (any case) becomes a photo library
        /// node; for example, tokens ["Pictures","X.photoslibrary"] do, while the empty root tokens
        /// never do.
        /// </summary>
        static AutoSaveFolderNode FromTokens(string[] tokens, AutoSaveFolderNode parent)
        {
            if (tokens.Any() && IsPhotoLibraryRoot(tokens.Last()))
                return new AutoSavePhotoLibraryNode(tokens, parent);

            return new AutoSaveFolderNode(tokens, parent);
        }

        #endregion

        #region Properties

        public RangeObservableCollection<AutoSaveNode> Children => _children;

        public override TransferStatus Status => _folderStatus;

        public override UserStatus UserStatus => Status.ToUserStatus();

        public override string DisplayStatusString => string.Empty;

        public override string StatusToolTip => Status.GetUploadString();

        public override string StatusString => Status.GetUploadString();

        #endregion

        #region Methods

        /// <summary>
        /// Clears depth-first so every nested child collection is emptied, not only this folder's
        /// direct list.
        /// </summary>
        public void ClearChildren()
        {
            foreach (var folderChild in Children.OfType<AutoSaveFolderNode>())
            {
                folderChild.ClearChildren();
            }

            _children.Clear();
        }

        /// <summary>
        /// Matches only direct children by Item.Id, so an item-less stub cannot be removed this
        /// way; on success, the status recomputation may add this folder and its ancestors to
        /// dirtyNodes.
        /// </summary>
        public bool RemoveChild(long itemId, [CanBeNull] out AutoSaveNode removedNode, IList<AutoSaveNode> dirtyNodes)
        {
            if (dirtyNodes == null) throw new ArgumentNullException(nameof(dirtyNodes));

            if (RemoveChildCore(itemId, out removedNode))
            {
                RecomputeStatus(dirtyNodes);

                return true;
            }

            return false;
        }

        bool RemoveChildCore(long itemId, [CanBeNull] out AutoSaveNode removedNode)
        {
            var offset = Children.FirstOrDefault(n => n.Item != null && n.Item.Id == itemId);

            if (offset != null)
            {
                removedNode = offset;

                return _children.Remove(offset);
            }

            removedNode = null;

            return false;
        }

        /// <summary>
        /// Splits the item's relative path, then counts how many leading tokens match this folder's
        /// own tokens (current culture, case-insensitive). For a folder at ["A","B"] and
        /// "A/B/C/d.jpg", the tokens [A,B,C,d.jpg] give offset 2, and AddTokenizedChild descends
        /// from there.
        /// </summary>
        public AutoSaveNode PutChild(AutoSaveItem item, IList<AutoSaveNode> dirtyNodes)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (dirtyNodes == null) throw new ArgumentNullException(nameof(dirtyNodes));

            var pathTokens = String.IsNullOrEmpty(item.RelativePath) ? _rootTokens : item.RelativePath.Split(NodePathSeparators);

            int offset = 0;
            for (int i = 0; i < Math.Min(RelativePathTokens.Length, pathTokens.Length); i++)
            {
                var linkA = pathTokens[i];
                var linkB = RelativePathTokens[i];

                if (!linkA.Equals(linkB, StringComparison.CurrentCultureIgnoreCase))
                    break;

                offset++;
            }

            return AddTokenizedChild(item, pathTokens, offset, dirtyNodes) ??
                   throw new InvalidOperationException(
                       $"{nameof(AddTokenizedChild)}() should never be null when {nameof(PutChild)} is called with a full path");
        }

        /// <summary>
        /// A folder or Unknown item stops once every token is consumed: a stub whose path equals it
        /// is promoted to the real node, and otherwise the item is added as a child. A file stops
        /// when only its name token remains. Otherwise it descends into the child folder matching
        /// the token at offset, creating a stub if none exists. For example, [A,B,C,d.jpg] at [A,B]
        /// with offset 2 finds or creates stub [A,B,C] and adds d.jpg there at offset 3.
        /// </summary>
        protected virtual AutoSaveNode AddTokenizedChild(AutoSaveItem item, string[] pathTokens, int offset, IList<AutoSaveNode> dirtyNodes)
        {
            if (item.TargetType == TargetType.Folder || item.TargetType == TargetType.Unknown)
            {
                if (offset == pathTokens.Length)
                {
                    // when the path is an exact match of this item, then do a real item replacement
                    // stub nodes need to be cleared in order for this operation to work correctly
                    if (IsRelativePathMatch(pathTokens))
                        return UpdateSelfFromStubNodeToRealNode(item, dirtyNodes);

                    return AddOrUpdateChildCore(item, dirtyNodes);
                }
            }
            else if (offset == pathTokens.Length - 1)
            {
                return AddOrUpdateChildCore(item, dirtyNodes);
            }

            var folderChild = Children.OfType<AutoSaveFolderNode>().FirstOrDefault(n => n.IsRelativeTokenMatch(pathTokens, offset));
            offset++;
            if (folderChild == null)
                folderChild = AddStubFolderChild(pathTokens, offset, dirtyNodes);

            return folderChild.AddTokenizedChild(item, pathTokens, offset, dirtyNodes);
        }

        /// <summary>
        /// An existing child with the same id is updated and re-placed in the sorted children;
        /// otherwise a node of the right kind is created and pushed.
        /// </summary>
        protected AutoSaveNode AddOrUpdateChildCore(AutoSaveItem item, IList<AutoSaveNode> dirtyNodes)
        {
            var child = _children.FirstOrDefault(n => n.Item != null && n.Item.Id == item.Id);

            if (child != null)
            {
                child.Update(item, dirtyNodes);
                Reconcile(child);

                return child;
            }

            var newChild = CreateNode(item);
            PushChildNode(newChild, dirtyNodes);

            return newChild;
        }

        /// <summary>
        /// The stub's tokens are the first offset tokens, which is its own relative path. Having no
        /// Item, it enters neither the list nor the path index.
        /// </summary>
        AutoSaveFolderNode AddStubFolderChild(string[] pathTokens, int offset, IList<AutoSaveNode> dirtyNodes)
        {
            var stubTokens = pathTokens.Take(offset).ToArray();
            var folderNode = FromTokens(stubTokens, this);
            PushChildNode(folderNode, dirtyNodes);

            return folderNode;
        }

        /// <summary>
        /// Merges only the new child's status flags into the current status and keeps the highest
        /// priority, instead of rescanning every child; the change propagates upward only if the
        /// result differs.
        /// </summary>
        private void PushChildNode(AutoSaveNode node, IList<AutoSaveNode> dirtyNodes)
        {
            _children.Add(node);

            var stackStatus = Status.SetFlags(node.Status);
            SetFolderStatusCore(stackStatus.GetHighestPriorityStatus(), dirtyNodes);
        }

        /// <summary>
        /// Gives the stub its real item, then fully recomputes, because the item's own status now
        /// takes part in the folder status.
        /// </summary>
        protected AutoSaveNode UpdateSelfFromStubNodeToRealNode(AutoSaveItem item, IList<AutoSaveNode> dirtyNodes)
        {
            Update(item, dirtyNodes);
            RecomputeStatus(dirtyNodes);

            return this;
        }

        /// <summary>
        /// Removing and re-adding makes the sorted collection place the child again after its sort
        /// keys changed.
        /// </summary>
        void Reconcile(AutoSaveNode child)
        {
            _children.Remove(child);
            _children.Add(child);
        }

        /// <summary>
        /// Combines child status flags, short-circuiting to Errored when any child is Errored, then
        /// adds the folder item's own flags and keeps the highest priority; a folder with no
        /// children and no item ends as None.
        /// </summary>
        public void RecomputeStatus(IList<AutoSaveNode> dirtyNodes)
        {
            if (dirtyNodes == null) throw new ArgumentNullException(nameof(dirtyNodes));

            TransferStatus newFolderStatus = TransferStatus.None;

            foreach (var child in _children)
            {
                if (child.Status == TransferStatus.Errored)
                {
                    newFolderStatus = child.Status;
                    break;
                }

                newFolderStatus = newFolderStatus.SetFlags(child.Status);
            }

            // folders should be able to surface their own error conditions that are detected on other states
            if (Item != null)
                newFolderStatus = newFolderStatus.SetFlags(Item.Status);

            SetFolderStatusCore(newFolderStatus.GetHighestPriorityStatus(), dirtyNodes);
        }

        /// <summary>
        /// On a change, records this folder as dirty, raises notifications, re-places it among its
        /// parent's children and recomputes the parent. Propagation stops at the first ancestor
        /// whose status is unchanged, so dirtyNodes holds only folders whose status actually
        /// changed.
        /// </summary>
        void SetFolderStatusCore(TransferStatus newStatus, IList<AutoSaveNode> dirtyNodes)
        {
            if (newStatus != Status)
            {
                dirtyNodes.Add(this);
                _folderStatus = newStatus;

                RaisePropertyChanged(nameof(Status));
                RaisePropertyChanged(nameof(StatusToolTip));
                RaisePropertyChanged(nameof(StatusString));
                RaisePropertyChanged(nameof(UserStatus));

                Parent?.Reconcile(this);
                Parent?.RecomputeStatus(dirtyNodes);
            }
        }

        /// <summary>
        /// Unknown items are built as folders, with the photo library suffix checked against the
        /// full path; any other target type throws.
        /// </summary>
        AutoSaveNode CreateNode(AutoSaveItem item)
        {
            switch (item.TargetType)
            {
                case TargetType.File:
                    return CreateFileNode(item, this);

                case TargetType.Unknown:
                case TargetType.Folder:
                    if (IsPhotoLibraryRoot(item.FullPath))
                        return new AutoSavePhotoLibraryNode(item, this);

                    return new AutoSaveFolderNode(item, this);

                default:
                    throw new InvalidOperationException(
                        $"Invalid {item.TargetType} detected while generating {nameof(AutoSaveNode)}");
            }
        }

        static bool IsPhotoLibraryRoot(string path)
        {
            return path.EndsWith(photosLibraryExtention, StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion
    }
}
