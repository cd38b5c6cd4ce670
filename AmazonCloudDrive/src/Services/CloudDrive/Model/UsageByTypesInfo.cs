/*
 * Holds storage usage split into documents, photos, videos and other files, plus when that usage
 * was last calculated. Only LastUsageInfoCalculated raises a change notification; the four
 * category setters assign silently.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class UsageByTypesInfo : ReactiveLiteObject
    {
        private DateTimeOffset? _lastUsageInfoCalculated;

        public UsageByType UsageByDocuments { get; set; }
        public UsageByType UsageByPhotos { get; set; }
        public UsageByType UsageByVideos { get; set; }
        public UsageByType UsageByOthers { get; set; }
        public DateTimeOffset? LastUsageInfoCalculated { get { return _lastUsageInfoCalculated; } set { this.RaiseAndSetIfChanged(ref _lastUsageInfoCalculated, value); } }
        /// <summary>
        /// Documents + Others
        /// </summary>
        public long TotalNonMediaBytesUsage { get { return (this.UsageByDocuments?.total.bytes ?? 0) + (this.UsageByOthers?.total.bytes ?? 0); } }
        /// <summary>
        /// A null category counts as zero, e.g. documents holding 3 files with others null gives
        /// true, and both null gives false.
        /// </summary>
        public bool HasNonMediaFiles { get { return ((this.UsageByOthers?.total.count ?? 0) > 0 || (this.UsageByDocuments?.total.count ?? 0) > 0); } }
    }
}
