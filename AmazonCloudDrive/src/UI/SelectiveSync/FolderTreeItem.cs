/*
 * Models one folder in a tri-state selection tree of cloud folders. Each item keeps its current
 * State and the OriginalState last committed. Changing IsChecked pushes the same state down to
 * every descendant and asks the parent to recompute itself from its children, which can ripple up
 * to the root. Initialize, called on the top items of a freshly built tree, recomputes states
 * bottom-up, commits them as the baseline, and sorts the children at every level by name. IsDirty
 * tells whether this item or any ancestor differs from its baseline.
 */
using System;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Resources;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.SelectiveSync
{
    public class FolderTreeItem : ReactiveLiteObject
    {
        private FolderTreeItem _parent;
        private bool _isExpanded;
        private bool _disposed;

        public Node Node { get; }

        public FolderTreeItem(Node node, NodeSelectionState state)
        {
            Node = node ?? throw new ArgumentNullException(nameof(node));
            // Folders with no name show a localized placeholder.
            Name = node.Name ?? Strings.clouddrive_desktop_clouddrivepicker_nonamefolder;
            Children = new RangeObservableCollection<FolderTreeItem>();
            IsExpanded = false;

            OriginalState = state;
            State = state;
        }

        /// <summary>
        /// _disposed turns repeat calls into no-ops; children are disposed recursively and Children
        /// is then set to null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            if (Children != null)
            {
                foreach (var child in Children)
                {
                    child.Dispose();
                }
            }

            Children?.Clear();
            Children = null;

            _parent = null;

            base.Dispose(disposing);
        }

        public void SetParent([CanBeNull] FolderTreeItem parent) => _parent = parent;

        /// <summary>
        /// Property-change notifications bracket the whole cascade, so a listener sees this item's
        /// IsChecked change after its children and parent have been updated.
        /// </summary>
        private void SetState(NodeSelectionState newState, bool updateChildren, bool updateParent)
        {
            if (newState == State)
            {
                return;
            }

            RaisePropertyChanging(nameof(IsChecked));

            State = newState;

            if (updateChildren)
            {
                foreach (var child in Children)
                {
                    // Children get exactly the new state and never update the parent, so checking
                    // a folder checks its whole subtree without re-verifying this item once per
                    // child.
                    child.SetState(newState, true, false);
                }
            }

            if (updateParent)
            {
                // The parent recomputes from its direct children only, without reloading, and its
                // own SetState may carry the change further up.
                _parent?.VerifyCheckState(false);
            }

            RaisePropertyChanged(nameof(IsChecked));
        }

        public void Initialize()
        {
            VerifyCheckState(true);
            CommitState();
            Sort();
        }

        /// <summary>
        /// Derives this item's state from its children. Selected with children Selected and
        /// NotSelected becomes Selected plus ChildNotSelected. NotSelected with any child selected
        /// or partial becomes Selected, plus ChildNotSelected unless every child is Selected. A
        /// partial item whose children are all Selected becomes plain Selected. Leaf items keep
        /// their state.
        /// </summary>
        private void VerifyCheckState(bool reloadingFromDb)
        {
            if (Children.Count == 0)
            {
                return;
            }

            var modifiedState = State;

            var hasAllChecked = true;
            var hasChecked = false;

            foreach (var child in Children)
            {
                if (reloadingFromDb)
                {
                    // When reloading, children are resolved first, so states settle from the
                    // deepest folders upward.
                    child.VerifyCheckState(true);
                }
                hasChecked = hasChecked || child.State.HasFlag(NodeSelectionState.Selected) || child.State.HasFlag(NodeSelectionState.ChildNotSelected);
                hasAllChecked = hasAllChecked && child.State == NodeSelectionState.Selected;
            }

            if (modifiedState == NodeSelectionState.Selected && !hasAllChecked)
            {
                modifiedState |= NodeSelectionState.ChildNotSelected;
            }
            else if (modifiedState == NodeSelectionState.NotSelected && hasChecked)
            {
                modifiedState = NodeSelectionState.Selected;
                if (!hasAllChecked)
                {
                    modifiedState |= NodeSelectionState.ChildNotSelected;
                }
            }
            else if (modifiedState.HasFlag(NodeSelectionState.ChildNotSelected) && hasAllChecked)
            {
                modifiedState = NodeSelectionState.Selected;
            }

            if (modifiedState != State)
            {
                // Children are already consistent, so only the parent is notified.
                SetState(modifiedState, false, true);
            }
        }

        private void Sort()
        {
            if (Children == null)
            {
                return;
            }

            foreach (var child in Children)
            {
                child?.Sort();
            }

            Children.Sort(n => n.Name);
        }

        public RangeObservableCollection<FolderTreeItem> Children { get; private set; }

        public string Name { get; }

        public bool IsDirty => HasSelectionStateChanged || IsParentDirty;
        public bool HasSelectionStateChanged => OriginalState != State;
        /// <summary>
        /// A dirty ancestor makes every descendant dirty, so changing a folder also marks its
        /// unchanged subfolders as dirty.
        /// </summary>
        public bool IsParentDirty => _parent != null && _parent.IsDirty;

        public NodeSelectionState State { get; private set; }
        public NodeSelectionState OriginalState { get; private set; }

        public bool? IsChecked
        {
            get
            {
                // Only exactly NotSelected or exactly Selected map to false or true; any state
                // combined with ChildNotSelected reads as null, the indeterminate checkbox.
                if (State == NodeSelectionState.NotSelected) return false;
                if (State == NodeSelectionState.Selected) return true;
                return null;
            }
            // Setting the value cascades both down to the children and up to the parent.
            set => SetState(ConvertIsChecked(value), true, true);
        }

        public void CommitState() => OriginalState = State;

        private static NodeSelectionState ConvertIsChecked(bool? newState)
        {
            // Null maps to the partial state, Selected plus ChildNotSelected.
            if (!newState.HasValue) return NodeSelectionState.Selected | NodeSelectionState.ChildNotSelected;
            return newState.Value ? NodeSelectionState.Selected : NodeSelectionState.NotSelected;
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
        }
    }
}
