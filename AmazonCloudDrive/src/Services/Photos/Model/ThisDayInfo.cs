/*
 * Groups photo metadata for one day and month across a range of years, and stamps LastUpdateTime
 * with local time when built.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Photos.Model
{
    public sealed class ThisDayInfo
    {
        public ThisDayInfo(int day, int month, int startYear, int endYear, [NotNull]List<PhotoNodeMetadata> photoMetadatas)
        {
            if(photoMetadatas == null)
            {
                throw new ArgumentNullException(nameof(photoMetadatas));
            }

            Day = day;
            Month = month;
            StartYear = startYear;
            EndYear = endYear;
            // The list is stored as passed, so later changes made by the caller show through.
            PhotoMetadatas = photoMetadatas;
            LastUpdateTime = DateTimeOffset.Now;
        }

        public int Day { get; }
        public int Month { get; }
        public int StartYear { get; }
        public int EndYear { get; }
        public List<PhotoNodeMetadata> PhotoMetadatas { get; }
        /// <summary>
        /// Each read builds a new Random and picks any index below Count. An empty list gives index
        /// 0, and the indexer throws.
        /// </summary>
        public string RandomizedThisDayThumbnail => PhotoMetadatas[new Random().Next(PhotoMetadatas.Count)].ThumbnailPath;
        public DateTimeOffset LastUpdateTime { get; set; }
    }
}
