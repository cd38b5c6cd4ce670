/*
 * Models one entry in a tree of auto-save paths. A folder node is built from path segments alone,
 * and a file node wraps an AutoSaveItem. Display properties read through to the current item, with
 * fixed fallbacks when there is none, and the node re-raises every property change of that item
 * under its own name. Update swaps in a fresh item, disposes the old one, and asks the parent to
 * recompute its status when the transfer status changed. DefaultComparer orders sibling nodes for
 * display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using JetBrains.Annotations;

using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI.Helpers;

namespace Amazon.CloudDrive.UI
{
    public class AutoSaveNode : ReactiveLiteObject, IDisplayItem, IDisposable, INotifyPropertyChanged
    {
        private readonly TargetType _targetType;
        private readonly AutoSaveFolderNode _parent;

        /// <summary>
        /// Relative path split into segments on the directory separator; the matching helpers
        /// compare these case-insensitively using the current culture.
        /// </summary>
        protected string[] RelativePathTokens { get; private set; }

        private AutoSaveItem _item;

        /// <summary>
        /// Builds a folder node with no item, so every forwarding property returns its fallback
        /// until Update assigns one.
        /// </summary>
        protected AutoSaveNode(string[] relativePathTokens, AutoSaveFolderNode parent)
        {
            RelativePathTokens = relativePathTokens;
            _targetType = TargetType.Folder;
            _parent = parent;
        }

        /// <summary>
        /// Assigning through the Item property rather than the field subscribes to the item's
        /// changes from the start.
        /// </summary>
        protected AutoSaveNode(AutoSaveItem item, AutoSaveFolderNode parent)
        {
            RelativePathTokens = item.RelativePath.Split(NodePathSeparators);
            _targetType = item.TargetType;
            _parent = parent;
            Item = item;
        }

        [CanBeNull]
        public AutoSaveItem Item
        {
            get
            {
                return _item;
            }
            // Work happens only on a real reference change: the old item is unsubscribed, every
            // property that reads from Item is re-announced, and the node subscribes to the new
            // item so its later changes arrive through ProxyPropertyChanged.
            private set
            {
                var oldItem = _item;
                RaiseAndSetIfChanged(ref _item, value, nameof(Item));
                if (ReferenceEquals(oldItem, _item))
                    return;

                if (oldItem != null)
                {
                    oldItem.PropertyChanged -= ProxyPropertyChanged;
                }
                RaisePropertyChanged(nameof(CanViewItem));
                RaisePropertyChanged(nameof(FriendlyName));
                RaisePropertyChanged(nameof(FullPath));
                RaisePropertyChanged(nameof(Status));
                RaisePropertyChanged(nameof(UserStatus));
                RaisePropertyChanged(nameof(StatusString));
                RaisePropertyChanged(nameof(StatusToolTip));
                RaisePropertyChanged(nameof(DisplayStatusString));
                RaisePropertyChanged(nameof(RemainingTimeInSeconds));
                RaisePropertyChanged(nameof(Progress));
                RaisePropertyChanged(nameof(SizeBytes));
                RaisePropertyChanged(nameof(LastModifiedDate));
                _item.PropertyChanged += ProxyPropertyChanged;
            }
        }

        [CanBeNull]
        public AutoSaveFolderNode Parent => _parent;

        /// <summary>
        /// Walks from the direct parent up to the root, nearest first; it is evaluated lazily, so
        /// it follows the chain as it is when enumerated.
        /// </summary>
        public IEnumerable<AutoSaveFolderNode> Parents
        {
            get
            {
                var curr = Parent;
                while (curr is not null)
                {
                    yield return curr;
                    curr = curr.Parent;
                }
            }
        }

        public TargetType TargetType => _targetType;

        public bool ShowEmptySize => _targetType == TargetType.Folder;

        public bool CanViewItem
        {
            get { return Item?.CanViewItem == true; }
        }

        public bool ShowLastModifiedDate
        {
            get { return Item != null; }
        }

        public virtual string FriendlyName
        {
            // Without an item, the last path segment is the name, e.g. segments {"Photos","Trips"}
            // give "Trips"; an empty segment array gives an empty string.
            get { return Item?.FriendlyName ?? RelativePathTokens.LastOrDefault() ?? string.Empty; }
        }

        public string FullPath
        {
            get { return Item?.FullPath ?? string.Empty; }
        }

        public double Progress => Item?.Progress ?? 1.0;

        public long SizeBytes => Item?.SizeBytes ?? 0;

        public long Id => Item?.Id ?? 0;

        public virtual TransferStatus Status => Item?.Status ?? TransferStatus.None;

        public virtual UserStatus UserStatus => Item?.UserStatus ?? UserStatus.Waiting;

        public TransferError ErrorCode => Item?.ErrorCode ?? TransferError.None;

        public virtual string StatusString => Item?.StatusString;

        public virtual string StatusToolTip => Item?.StatusToolTip;

        public virtual string DisplayStatusString => Item?.DisplayStatusString;

        /// <summary>
        /// Minus one second marks the remaining time as unknown, the same value RecordItem starts
        /// with; progress likewise reads as complete (1.0) when there is no item.
        /// </summary>
        public TimeSpan RemainingTimeInSeconds => Item?.RemainingTimeInSeconds ?? TimeSpan.FromSeconds(-1.0);

        public DateTimeOffset LastModifiedDate => Item?.LastModifiedDate ?? DateTimeOffset.MinValue;

        public DateTimeOffset SortDate => Item?.SortDate ?? DateTimeOffset.MinValue;

        /// <summary>
        /// Only reachable through IDisplayItem; it forwards the event to the item and does nothing
        /// when there is none.
        /// </summary>
        void IDisplayItem.SubscribeForProgress(FileTransferProgressEvent p)
        {
            if (p == null)
            {
                throw new ArgumentNullException("p", "[NullGuard] p is null.");
            }
            Item?.SubscribeForProgress(p);
        }

        /// <summary>
        /// Re-raises each item change under the same property name, so bindings on the node update
        /// without seeing the item.
        /// </summary>
        private void ProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Returns null when there is no item; otherwise it returns the item's link, which must not
        /// be null.
        /// </summary>
        public virtual CloudDriveLink GetWebLink()
        {
            AutoSaveItem item = Item;
            if (item == null)
            {
                return null;
            }
            return item.GetWebLink() ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Helpers.CloudDriveLink Amazon.CloudDrive.UI.AutoSaveNode::GetWebLink()' is null.");
        }

        /// <summary>
        /// Disposes the previous item before assigning the new one, and passes dirtyNodes to the
        /// parent's RecomputeStatus only when the transfer status actually changed.
        /// </summary>
        public void Update(AutoSaveItem item, IList<AutoSaveNode> dirtyNodes)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "[NullGuard] item is null.");
            }
            if (dirtyNodes == null)
            {
                throw new ArgumentNullException("dirtyNodes", "[NullGuard] dirtyNodes is null.");
            }
            // Read before the swap, because afterwards Status reflects the new item.
            TransferStatus previousStatus = Status;
            Item?.Dispose();
            Item = item;
            if (previousStatus != Item.Status)
            {
                Parent?.RecomputeStatus(dirtyNodes);
            }
        }

        /// <summary>
        /// Compares one segment at offset and returns false when this node's path is too short;
        /// pathTokens is indexed without a check, so it must have more than offset elements.
        /// </summary>
        protected bool IsRelativeTokenMatch(string[] pathTokens, int offset)
        {
            if (RelativePathTokens.Length <= offset)
            {
                return false;
            }
            return RelativePathTokens[offset].Equals(pathTokens[offset], StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Requires the same segment count and every segment equal ignoring case, e.g. {"A","b"}
        /// matches {"a","B"} but not {"a"}.
        /// </summary>
        protected bool IsRelativePathMatch(string[] pathTokens)
        {
            if (pathTokens.Length != RelativePathTokens.Length)
            {
                return false;
            }
            for (int i = 0; i < pathTokens.Length; i++)
            {
                if (!RelativePathTokens[i].Equals(pathTokens[i], StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only file items may become plain nodes; any other target type throws.
        /// </summary>
        protected static AutoSaveNode CreateFileNode(AutoSaveItem item, AutoSaveFolderNode parent)
        {
            if (item.TargetType != TargetType.File)
            {
                throw new InvalidOperationException($"Invalid {item.TargetType} detected while generating file {"AutoSaveNode"}");
            }
            return new AutoSaveNode(item, parent);
        }

        /// <summary>
        /// Unsubscribes before disposing the item so the item no longer raises into this node.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && Item != null)
            {
                Item.PropertyChanged -= ProxyPropertyChanged;
                Item.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Folders come before files, then failed nodes before the rest, then names by
        /// culture-sensitive CompareTo; e.g. a failed file "b" sorts after every folder but before
        /// a waiting file "a".
        /// </summary>
        public static readonly IComparer<AutoSaveNode> DefaultComparer = new ExpressionComparer<AutoSaveNode>(delegate (AutoSaveNode x, AutoSaveNode y) {
            if (x.TargetType != y.TargetType)
            {
                if (x.TargetType != TargetType.Folder)
                {
                    return 1;
                }
                return -1;
            }
            bool xHasError = x.UserStatus == UserStatus.Failed;
            bool yHasError = y.UserStatus == UserStatus.Failed;
            if (xHasError && !yHasError)
            {
                return -1;
            }
            if (!xHasError && yHasError)
            {
                return 1;
            }
            return x.FriendlyName.CompareTo(y.FriendlyName);
        });

        /// <summary>
        /// Relative paths are split on the platform directory separator only.
        /// </summary>
        protected static readonly char[] NodePathSeparators = new char[] { Path.DirectorySeparatorChar };
    }
}
