/*
 * Presents a folder path as one flat, indexed sequence: the ancestor nodes in Parents come first,
 * then the Current node, then its Children. The indexer, both IndexOf overloads, TotalItems and
 * ToList all use this layout, so Current always sits at position ParentsCount. Parents and
 * Children may be null and then count as zero items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Resources;
using Foundation;
using JetBrains.Annotations;
using ObjCRuntime;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    public class NodeBranch : NSObject
    {
        public PathNodeList Parents { get; set; }
        public PathNode Current { get; set; }
        public List<PathNode> Children { get; set; }

        /// <summary>
        /// Falls back to a localized string resource when Current is null or has no name, so
        /// callers always get display text.
        /// </summary>
        [NotNull]
        public string Name => Current?.Name ?? Strings.clouddrive_desktop_clouddrivepicker_nonamefolder;

        public int ParentsCount => Parents?.Count ?? 0;
        public int ChildrenCount => Children?.Count ?? 0;
        /// <summary>
        /// The +1 counts Current. For example, 2 parents and 3 children give 6 items.
        /// </summary>
        public int TotalItems => ParentsCount + ChildrenCount + 1;

        public PathNode this[int index]
        {
            get
            {
                // If Parents is null, the lifted comparison is false and control falls through to
                // the Current check, which then matches index 0.
                if (index < Parents?.Count)
                    return Parents[index];
                if (index == (Parents?.Count ?? 0))
                    return Current;
                // Children start right after Current. With 2 parents, index 3 maps to Children[0].
                return Children[index - ParentsCount - 1];
            }
        }

        public int IndexOf([NotNull] PathNode node)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node), "[NullGuard] node is null.");

            // Current is checked first, so a node that is also in Parents or Children still
            // reports the Current position.
            if (Current == node)
                return ParentsCount;
            if (Parents?.Contains(node) ?? false)
                return Parents.IndexOf(node);
            if (Children?.Contains(node) ?? false)
                return ParentsCount + 1 + Children.IndexOf(node);
            // -1 means the node is not in the branch.
            return -1;
        }

        public int IndexOf([NotNull] string nodeId)
        {
            if (nodeId == null)
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");

            // Reads Current.Node directly, so this overload expects Current to be set.
            if (Current.Node.NodeId == nodeId)
                return ParentsCount;
            // Nodes are matched by NodeId rather than by reference, and the first match wins.
            if (Parents?.Any(n => n.Node.NodeId == nodeId) ?? false)
                return Parents.FindIndex(n => n.Node.NodeId == nodeId);
            if (Children?.Any(n => n.Node.NodeId == nodeId) ?? false)
                return ParentsCount + 1 + Children.FindIndex(n => n.Node.NodeId == nodeId);
            return -1;
        }

        public List<PathNode> ToList()
        {
            var list = new List<PathNode>();
            if (Parents != null)
                list.AddRange(Parents);
            // Current is added even when it is null, so the list length always equals TotalItems.
            list.Add(Current);
            if (Children != null)
                list.AddRange(Children);

            return list ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.List`1<Amazon.CloudDrive.Services.CloudDrive.Model.PathNode> Amazon.CloudDrive.Services.CloudDrive.Model.NodeBranch::ToList()' is null.");
        }
    }
}
