/*
 * Identifies one photo by node id and year, with an optional thumbnail path that defaults to an
 * empty string.
 */
using System;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Photos.Model
{
    public class ThisDayPhotoInfo
    {
        /// <summary>
        /// The null checks apply only here; the public setters accept null afterwards.
        /// </summary>
        public ThisDayPhotoInfo(string nodeId, int year, string thumbnailPath = "")
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId));
            }
            if (thumbnailPath == null)
            {
                throw new ArgumentNullException(nameof(thumbnailPath));
            }

            NodeId = nodeId;
            Year = year;
            ThumbnailPath = thumbnailPath;
        }

        public string NodeId { get; set; }
        public int Year { get; set; }
        public string ThumbnailPath { get; set; }
    }
}
