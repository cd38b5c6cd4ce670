/*
 * Builds an ordered path of PathNode entries, each created from a Node or a name gets the list's
 * Count at that moment as its third constructor argument. GetRelativePath renders the path as a
 * separator-joined string that skips root entries.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using NullGuard;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    public class PathNodeList : List<PathNode>
    {
        public PathNodeList()
        {
        }

        /// <summary>
        /// Goes through AddRange, so the nodes receive 0, 1, 2 and so on in list order.
        /// </summary>
        public PathNodeList([AllowNull] List<Node> nodes)
        {
            if (nodes == null) throw new ArgumentNullException(nameof(nodes));

            AddRange(nodes);
        }

        public PathNodeList([AllowNull] List<PathNode> pathNodes)
        {
            if (pathNodes == null) throw new ArgumentNullException(nameof(pathNodes));

            AddRange(pathNodes);
        }

        /// <summary>
        /// Count is read before the entry is added, so the first entry gets 0; node may be null
        /// here, but name may not.
        /// </summary>
        public void Add(string name, [CanBeNull] Node node)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));

            Add(new PathNode(name, node, Count));
        }

        /// <summary>
        /// A null node throws here, unlike the name-based overload.
        /// </summary>
        public void Add(Node node)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));

            Add(new PathNode(node, Count));
        }

        public void AddRange(List<Node> nodes)
        {
            if (nodes == null) throw new ArgumentNullException(nameof(nodes));

            foreach (var node in nodes)
                Add(node);
        }

        /// <summary>
        /// Appends the given PathNode objects unchanged through List.Add, so no new entries are
        /// built from the current Count.
        /// </summary>
        public void AddRange(List<PathNode> nodes)
        {
            if (nodes == null) throw new ArgumentNullException(nameof(nodes));

            foreach (var node in nodes)
                Add(node);
        }

        /// <summary>
        /// Gets the relative path formatted for usage in repo.
        /// </summary>
        /// <returns>The relative path.</returns>
        public string GetRelativePath([AllowNull] string seperator = "/", [AllowNull] Func<string, string> nameSanitization = null)
        {
            if (seperator == null) throw new ArgumentNullException(nameof(seperator));

            // The default sanitizer only replaces a null name with an underscore and leaves every
            // other name as it is.
            nameSanitization ??= (name) => name ?? "_";

            // Root entries are dropped before joining: for example, root, Photos and Trip with "/"
            // give "Photos/Trip", which the next step turns into "/Photos/Trip". A list holding
            // only roots gives "/".
            var pathParts = (from x in this where !x.IsRoot select nameSanitization(x.Name)).ToList();
            var relativePath = string.Join(seperator, pathParts);
            // Prefix with the separator
            relativePath = seperator + relativePath;
            return relativePath ?? throw new InvalidOperationException();
        }
    }
}
