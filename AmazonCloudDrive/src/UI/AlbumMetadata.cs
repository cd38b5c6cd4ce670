/*
 * Holds the descriptive data for one photo album: its node id, title, child count, cover images
 * and creation time. All values are set once in the constructor and exposed through get-only
 * properties, so an instance cannot be reassigned after it is built.
 */
using System;
using Amazon.CloudDrive.Services.Photos;

namespace Amazon.CloudDrive.UI
{
    public sealed class AlbumMetadata
    {
        /// <summary>
        /// Rejects a null node id, title or cover array with ArgumentNullException. Empty strings,
        /// an empty cover array and any child count, including zero or a negative value, are
        /// accepted unchanged.
        /// </summary>
        public AlbumMetadata(string nodeId,
            string title,
            int childrenCount,
            Cover[] covers,
            DateTimeOffset dateCreated)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId));
            }
            if (title == null)
            {
                throw new ArgumentNullException(nameof(title));
            }
            if (covers == null)
            {
                throw new ArgumentNullException(nameof(covers));
            }
            this.NodeId = nodeId;
            this.Title = title;
            this.ChildrenCount = childrenCount;
            // Stores the caller's array reference, not a copy, so later changes to that array's
            // elements show through Covers.
            this.Covers = covers;
            this.DateCreated = dateCreated;
        }

        public string NodeId { get; }

        public string Title { get; }

        public int ChildrenCount { get; }

        public Cover[] Covers { get; }

        public DateTimeOffset DateCreated { get; }
    }
}
