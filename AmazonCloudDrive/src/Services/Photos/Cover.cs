using System.Linq;
using Amazon.CloudDrive.Database.CloudDrive;

namespace Amazon.CloudDrive.Services.Photos
{
    /// <summary>
    /// One image of an album cover: the cover node, its place in the layout and, once downloaded,
    /// the local thumbnail.
    /// </summary>
    public class Cover
    {
        public Cover(string nodeId, string ownerId, CoverType coverType)
        {
            NodeId = nodeId;
            OwnerId = ownerId;
            CoverType = coverType;
        }

        public string NodeId { get; }

        public string OwnerId { get; }

        public CoverType CoverType { get; }

        /// <summary>
        /// Null until the thumbnail is on disk; the view shows the placeholder of the cover type
        /// meanwhile.
        /// </summary>
        public string ThumbnailPath { get; set; }

        /// <summary>
        /// Where the thumbnail of this cover is cached, one file per node and size.
        /// </summary>
        public string ExpectedPath => ThumbnailWorker.CreateDefaultPath(NodeId, CoverType.ThumbnailSize());

        /// <summary>
        /// Lays out up to three cover nodes: one fills the cover, two split it left and right,
        /// three put one on the left and two stacked on the right.
        /// </summary>
        public static Cover[] CreateCovers(NodeCoverRecord[] records)
        {
            var covers = records ?? new NodeCoverRecord[0];
            switch (covers.Length)
            {
                case 0:
                    return new Cover[0];
                case 1:
                    return new[] { new Cover(covers[0].CoverNodeId, covers[0].OwnerId, CoverType.Single) };
                case 2:
                    return new[]
                    {
                        new Cover(covers[0].CoverNodeId, covers[0].OwnerId, CoverType.Left),
                        new Cover(covers[1].CoverNodeId, covers[1].OwnerId, CoverType.Right)
                    };
                default:
                    return covers.Take(3).Select((c, i) => new Cover(c.CoverNodeId, c.OwnerId,
                        i == 0 ? CoverType.Left : i == 1 ? CoverType.TopRight : CoverType.BottomRight)).ToArray();
            }
        }

        /// <summary>
        /// The cover of an album without images: a single placeholder.
        /// </summary>
        public static Cover AsEmptyAlbum()
        {
            return new Cover(null, null, CoverType.Single);
        }
    }
}
