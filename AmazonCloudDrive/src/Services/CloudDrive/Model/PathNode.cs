/*
 * Wraps a possibly null Node with a display name and a depth. It also tracks an optional size,
 * count and bail flag, whose setters go through ReactiveLiteObject's RaiseAndSetIfChanged. The
 * first constructor suits named entries without a resolved node. The second copies the name from a
 * required node and can seed the size and count.
 */
using JetBrains.Annotations;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class PathNode : ReactiveLiteObject
    {
        private long? _size;
        private long? _count;
        private bool _statsBailed;

        /// <summary>
        /// The name is required, but the node may be null. In that case IsRoot falls back to false
        /// and NodeId is null.
        /// </summary>
        public PathNode(string name, [CanBeNull]Node node, int depth)
        {
            if (name == null) throw new ArgumentNullException(nameof(name), "[NullGuard] name is null.");
            Name = name;
            Node = node;
            Depth = depth;
            IsRoot = node?.IsRoot ?? false;
        }

        /// <summary>
        /// Setting Size and Count through their setters here also raises SizeKnown during
        /// construction.
        /// </summary>
        public PathNode(Node node, int depth, long? size = null, long? count = null)
        {
            if (node == null) throw new ArgumentNullException(nameof(node), "[NullGuard] node is null.");
            Node = node;
            Name = node.Name;
            Depth = depth;
            IsRoot = node.IsRoot;
            Size = size;
            Count = count;
        }

        public int Depth { get; }
        public string Name { get; }
        public string NodeId => Node?.NodeId;
        public bool IsRoot { get; }
        public long? Size
        {
            get
            {
                return _size;
            }
            set
            {
                // SizeKnown is computed and has no setter, so each input setter raises its change
                // itself. It does so even when the value did not change.
                this.RaiseAndSetIfChanged(ref _size, value);
                RaisePropertyChanged("SizeKnown");
            }
        }

        public long? Count
        {
            get
            {
                return _count;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _count, value);
                // Same reason as in Size: Count feeds SizeKnown.
                RaisePropertyChanged("SizeKnown");
            }
        }
        public bool StatsBailed
        {
            get
            {
                return _statsBailed;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _statsBailed, value);
            }
        }

        /// <summary>
        /// True only once both figures are non-null. A size of 0 with a count of 0 still counts as
        /// known.
        /// </summary>
        public bool SizeKnown => Size != null && Count != null;

        /// <summary>
        /// Read-only and may be null, so use NodeId and IsRoot rather than dereferencing Node
        /// directly.
        /// </summary>
        [CanBeNull]
        public Node Node { get; }
    }
}
