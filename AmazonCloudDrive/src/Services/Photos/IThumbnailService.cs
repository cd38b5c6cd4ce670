using System.Collections.Concurrent;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Newtonsoft.Json.Linq;
using JetBrains.Annotations;
using Path = System.IO.Path;

namespace Amazon.CloudDrive.Services.Photos
{
    /// <summary>
    /// Fetches, checks and cleans up photo and album thumbnails kept on disk or in memory.
    /// </summary>
    public interface IThumbnailService
    {
        /**
         * Gets the additional thumbnails for a given album node. This method returns 4 additional thumbnails
         * for an album node. The album does not need to contain more than 1 image in order for a thumbnail to be
         * returned. An array with empty values (nulls) will be returned if there are no images in an album.
         */
        Cover[] GetAlbumCovers(string albumNodeId);

        /**
         * This function gets the thumbnail of a given image at given "cropBounds" scaled down/up to fit within
         * the given frame dimensions "viewBox".
         */
        Task GetSmartCroppedThumbnail(
            string nodeId,
            [CanBeNull]string ownerId,
            double viewBoxWidth,
            double viewBoxHeight,
            string thumbnailPath = null);

        /**
         * Optional params:
         * ownerId - when sharing an image, the owner of the image. This is used for the authorization check on the backend.
         * thumbnailPath - The location to download the thumbnail to. If this is not set, the download will be done to memory.
         */
        Task<string> GetThumbnail(
            string nodeId,
            [CanBeNull] string ownerId,
            string viewBox,
            string cropOffset = null,
            string cropSize = null,
            string thumbnailPath = null);
        
        /**
         * Check to see if a thumbnail that is already on disk is valid. This is determined based on
         * the existence of the file, the size of the file and if the file can be decoded.
         */
        bool IsThumbnailValid(string thumbnailPath);

        /**
         * Sometimes the thumbnails need to be deleted after use because the thumbnail is invalid (and we are not re-downloading it)
         * or for some other reason. This method deletes all the specified thumbnails and returns the number of thumbnail
         * that were successfully deleted.
         */
        int DeleteThumbnails(IEnumerable<string> thumbnailPaths);
        
        /// <summary>
        /// Queues a path for later deletion, so files still in use are not removed at once.
        /// </summary>
        void AddPathForDeletion(string path);
        /// <summary>
        /// Deletes every path queued by AddPathForDeletion.
        /// </summary>
        void FlushPathsForDeletion();
    }
}
