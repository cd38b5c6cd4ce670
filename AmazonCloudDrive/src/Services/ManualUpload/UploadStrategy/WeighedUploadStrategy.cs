using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.ManualUpload.UploadStrategy
{
    /// <summary>
    /// Hands out the uploads that are due, round by round: each round takes up to the weight of each
    /// content type (UploadStrategyWeights, 1 for a type it does not name, none for a weight of 0),
    /// so no type starves the others. The slots end when a round finds nothing due.
    /// </summary>
    public class WeighedUploadStrategy : IUploadStrategy, ISlotContext
    {
        private readonly IManualUploadDatabase _db;
        private readonly IAppSettings _appSettings;

        public WeighedUploadStrategy([NotNull] IManualUploadDatabase db, [NotNull] IAppSettings appSettings)
        {
            _db = db ?? throw new ArgumentNullException(nameof(db));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
        }

        public IEnumerable<Slot> GetSlots()
        {
            var weights = _appSettings.UploadStrategyWeights;
            bool found;
            do
            {
                found = false;
                foreach (ContentType type in Enum.GetValues(typeof(ContentType)))
                {
                    var weight = weights != null && weights.TryGetValue(type, out var w) ? w : 1;
                    if (weight <= 0)
                        continue;

                    foreach (var record in DueUploads(_db, weight, contentType: type))
                    {
                        found = true;
                        yield return new Slot(this, type, record);
                    }
                }
            }
            while (found);
        }

        /// <summary>
        /// Waiting or retrying uploads whose retry time has come, not suspended and not skipped.
        /// </summary>
        internal static IReadOnlyCollection<UploadRecord> DueUploads(IManualUploadDatabase db, int count,
            ContentType? contentType = null, FileSizeFilter? fileSizeFilter = null)
        {
            return db.GetAll(transferStatus: TransferStatus.Waiting | TransferStatus.Retrying,
                count: count,
                filterRetries: true,
                suspendedReason: UploadSuspendedReason.None,
                excludeSkipped: true,
                contentType: contentType,
                fileSizeFilter: fileSizeFilter);
        }

        public void ReleaseSlot(Slot slot)
        {
        }

        public void Dispose()
        {
        }
    }
}
