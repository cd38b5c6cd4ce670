/*
 * Describes one requested scan of a local folder: the path, when it may start, and flags that
 * choose how deep to go and what to report. The start moment is the construction time plus
 * StartDelay, so setting the delay after construction still shifts it. Identity rests on Path
 * only, so requests for the same folder with different flags or times count as equal.
 */
using System;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    public partial class FolderScanRequest : ISyncReconciliationRequest, IEquatable<FolderScanRequest>
    {
        public FolderScanRequest(string path)
        {
            Path = path;
            // Captured once from the local clock at construction and read-only, so StartTime can
            // only move through StartDelay.
            Timestamp = DateTimeOffset.Now;
        }

        #region Implementation of ISyncReconciliationRequest

        public ScanType Type => ScanType.FolderScan;

        #endregion

        public DateTimeOffset Timestamp { get; }

        public TimeSpan StartDelay { get; set; }

        /// <summary>
        /// Computed on each read. For example, a request built at time T with a StartDelay of 5
        /// seconds yields T plus 5 seconds; with the default zero delay it equals Timestamp.
        /// </summary>
        public DateTimeOffset StartTime => Timestamp + StartDelay;

        public string Path { get; }

        private bool _scanSubFolders;

        public bool ScanSubFolders
        {
            // Reads true only when ScanChildren is also true. Setting ScanSubFolders true with
            // ScanChildren false reads back false, and it turns true once ScanChildren is set,
            // because the stored value is kept.
            get => ScanChildren && _scanSubFolders;
            set => _scanSubFolders = value;
        }

        public bool ScanChildren { get; set; }

        public bool PublishDeletions { get; set; }

        public bool PublishPending { get; set; }

        public bool PublishIgnored { get; set; }

        public bool FindChanges { get; set; }

        public bool IgnoredFileHealthCheck { get; set; }

        public bool PublishNotSelectedSynced { get; set; }

        public bool PublishNotSelectedUnsynced { get; set; }

        public bool Equals(FolderScanRequest other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other", "[NullGuard] other is null.");
            }

            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Ordinal, case-sensitive comparison, so paths that differ only in letter case are
            // distinct requests.
            return string.Equals(Path, other.Path);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj", "[NullGuard] obj is null.");
            }

            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires an exact type match, so an instance of a derived type never equals a
            // FolderScanRequest, even with the same path.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((FolderScanRequest)obj);
        }

        public override int GetHashCode()
        {
            // Hashes only Path, matching Equals; a null path hashes to zero.
            return Path?.GetHashCode() ?? 0;
        }
    }
}
