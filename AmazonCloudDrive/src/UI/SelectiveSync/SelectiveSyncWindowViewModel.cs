/*
 * Drives a window for choosing which folders sync. It loads the folder tree once, exposes the
 * top-level folders in SyncFolders, lets the user check or uncheck all of them, and turns the
 * edits into a SelectiveSyncChanges summary. Refresh waits for the root node, any cold boot and
 * any change fetch in progress before reading the stored selection settings. SyncFolders is
 * registered for collection synchronization with _itemsLock, and its contents are replaced or
 * toggled under that lock. IsLoading stays true from construction until the first Refresh
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;

namespace Amazon.CloudDrive.UI.SelectiveSync
{
    public class SelectiveSyncWindowViewModel : ReactiveLiteObject
    {
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly INodeService _nodeService;
        private readonly IFolderColdBootInfo _folderColdBootInfo;
        private readonly ICloudDriveChangesService _changes;
        private readonly object _itemsLock;
        private RangeObservableCollection<FolderTreeItem> _syncFolders;
        private bool _isLoading;
        /// <summary>
        /// Set as soon as the first Refresh starts, so later calls return at once even if that
        /// first call failed or was cancelled.
        /// </summary>
        private bool _isRefereshed;

        public SelectiveSyncWindowViewModel(
            ISelectiveSyncService selectiveSyncService,
            INodeService nodeService,
            IFolderColdBootInfo folderColdBootInfo,
            ICloudDriveChangesService changes,
            IBindingOperations bindingOperations)
        {
            _itemsLock = new object();
            _selectiveSyncService = selectiveSyncService ?? throw new ArgumentNullException(nameof(selectiveSyncService));
            _nodeService = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
            _folderColdBootInfo = folderColdBootInfo ?? throw new ArgumentNullException(nameof(folderColdBootInfo));
            _changes = changes ?? throw new ArgumentNullException(nameof(changes));

            if (bindingOperations == null)
            {
                throw new ArgumentNullException(nameof(bindingOperations));
            }

            IsLoading = true;
            SyncFolders = new RangeObservableCollection<FolderTreeItem>();

            // Registration runs on the main thread with the same lock that guards later edits made
            // from background continuations.
            this.InvokeOnMainThread(() => bindingOperations.EnableCollectionSynchronization(SyncFolders, _itemsLock));
        }

        protected override void Dispose(bool disposing)
        {
            lock (_itemsLock)
            {
                foreach (var syncFolder in SyncFolders)
                {
                    // Each top-level item disposes its own subtree.
                    syncFolder.Dispose();
                }

                SyncFolders.Clear();
            }

            base.Dispose(disposing);
        }

        public async Task Refresh(SelectiveSyncWindowSource source, CancellationToken cancellationToken)
        {
            if (_isRefereshed)
            {
                return;
            }

            _isRefereshed = true;

            // Yields so the caller gets a pending task back before any loading work runs.
            await Task.Yield();

            IsLoading = true;

            // ConfigureAwait(false) lets the rest of the method run off the main thread, which is
            // why the collection edit below takes _itemsLock.
            var rootNode = await _nodeService.GetRootNode().ConfigureAwait(false);
            if (_folderColdBootInfo.IsColdBooting)
            {
                await _folderColdBootInfo.ColdBootingFinished.WaitAsync(cancellationToken).ConfigureAwait(false);
            }

            if (_changes.IsGettingChanges)
            {
                await _changes.GetLatestChanges().WaitAsync(cancellationToken).ConfigureAwait(false);
            }

            var selectiveSyncNodes = _selectiveSyncService.GetNodeSelectionSettings();

            // ToDictionary throws on a duplicate NodeId. When the window is opened from selective
            // sync, every folder starts unchecked; from any other source, each folder starts from
            // its stored IsSelected.
            var nodeDictionary = selectiveSyncNodes.ToDictionary(
                key => key.NodeId,
                value => new FolderTreeItem(value, ToSelectionState((source != SelectiveSyncWindowSource.SelectiveSync) && value.IsSelected)));

            var folders = new List<FolderTreeItem>();
            foreach (var selectiveSyncNode in selectiveSyncNodes)
            {
                // Nodes without a parent id are skipped.
                if (!nodeDictionary.TryGetValue(selectiveSyncNode.NodeId, out var childNodeItem) ||
                    selectiveSyncNode.ParentNodeId == null)
                {
                    continue;
                }

                // Direct children of the root become top-level rows. Deeper nodes are linked under
                // their parent, and a node whose parent is missing from the settings is dropped.
                if (selectiveSyncNode.ParentNodeId == rootNode.NodeId)
                {
                    folders.Add(childNodeItem);
                }
                else
                {
                    if (nodeDictionary.TryGetValue(selectiveSyncNode.ParentNodeId, out var parentNode))
                    {
                        parentNode.Children.Add(childNodeItem);
                        childNodeItem.SetParent(parentNode);
                    }
                }
            }

            foreach (var folder in folders)
            {
                // Settles partial states bottom-up for each top-level folder, commits them as the
                // baseline, and sorts every nested level by name.
                folder.Initialize();
            }

            lock (_itemsLock)
            {
                SyncFolders.Clear();
                // Top-level rows are sorted here because Initialize sorts only children.
                SyncFolders.AddRange(folders.OrderBy(n => n.Name));
            }

            IsLoading = false;
        }

        private static NodeSelectionState ToSelectionState(bool selected) => selected ?
            NodeSelectionState.Selected : NodeSelectionState.NotSelected;

        public void SelectAllFolders() => ToggleStateOfAllFolders(true);

        public void UnselectAllFolders()
        {
            ToggleStateOfAllFolders(false);
        }

        public SelectiveSyncChanges GetSelectiveSyncChanges()
        {
            var selectiveSyncChanges = new SelectiveSyncChanges();

            var checkedCount = 0;
            var totalCount = 0;
            foreach (var node in _syncFolders)
            {
                GetSelectiveSyncChanges(node, selectiveSyncChanges, ref checkedCount, ref totalCount);
            }

            // Example: A selected, B unselected, and partial C with children C1 selected and C2
            // unselected give total 5 and checked 3 (A, C, C1), which is reported as Partial; a
            // partial folder still counts as checked.
            if (checkedCount == 0)
            {
                App.AddBusinessMetric(BusinessMetrics.SelectiveSyncUpdate, 1, "None");
            }
            else if (checkedCount == totalCount)
            {
                App.AddBusinessMetric(BusinessMetrics.SelectiveSyncUpdate, 1, "All");
            }
            else
            {
                App.AddBusinessMetric(BusinessMetrics.SelectiveSyncUpdate, 1, "Partial");
            }

            return selectiveSyncChanges ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Descends only into partial items, since a fully checked or unchecked folder already
        /// implies its subtree. The commit comes after the recursion, so children are visited while
        /// the parent is still dirty and are recorded through IsParentDirty. Each visited item is
        /// then committed as its new baseline.
        /// </summary>
        private static void GetSelectiveSyncChanges(FolderTreeItem item, SelectiveSyncChanges selectiveSyncChanges, ref int checkedCount, ref int totalCount)
        {
            totalCount += 1;
            checkedCount += item.State.HasFlag(NodeSelectionState.Selected) ? 1 : 0;

            if (item.IsDirty)
            {
                selectiveSyncChanges.AddChangedFolder(item);
            }

            if (item.IsChecked == null && item.Children != null)
            {
                foreach (var childNode in item.Children)
                {
                    GetSelectiveSyncChanges(childNode, selectiveSyncChanges, ref checkedCount, ref totalCount);
                }
            }

            item.CommitState();
        }

        private void ToggleStateOfAllFolders(bool selectAll)
        {
            // Ignored until the tree has loaded.
            if (IsLoading)
            {
                return;
            }

            lock (_itemsLock)
            {
                foreach (var item in SyncFolders)
                {
                    // Setting IsChecked on a top-level row cascades to its whole subtree.
                    item.IsChecked = selectAll;
                }
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set => this.RaiseAndSetIfChanged(ref _isLoading, value);
        }

        public RangeObservableCollection<FolderTreeItem> SyncFolders
        {
            get => _syncFolders;
            set => this.RaiseAndSetIfChanged(ref _syncFolders, value);
        }
    }
}
