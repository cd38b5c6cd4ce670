using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Database.ManualUpload;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.ManualUpload.UploadStrategy
{
    /// <summary>
    /// Hands out the uploads that are due, small files first: of each round of RoundSize slots, the
    /// LowPriorityUploadDistributionFactor share (at least one) goes to files of FileSizeThreshold
    /// and more (BySizeSlotType.Low), the rest to smaller files (BySizeSlotType.High). The slots end
    /// when a round finds nothing due.
    /// </summary>
    public class SmallFileSizeUploadStrategy : IUploadStrategy, ISlotContext
    {
        private const int RoundSize = 8;

        private readonly IManualUploadDatabase _db;
        private readonly IAppSettings _appSettings;

        public SmallFileSizeUploadStrategy([NotNull] IManualUploadDatabase db, [NotNull] IAppSettings appSettings)
        {
            _db = db ?? throw new ArgumentNullException(nameof(db));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
        }

        public IEnumerable<Slot> GetSlots()
        {
            var large = Math.Clamp((int)Math.Round(RoundSize * _appSettings.LowPriorityUploadDistributionFactor), 1, RoundSize - 1);
            bool found;
            do
            {
                found = false;
                foreach (var record in WeighedUploadStrategy.DueUploads(_db, RoundSize - large, fileSizeFilter: FileSizeFilter.SmallFile))
                {
                    found = true;
                    yield return new Slot(this, BySizeSlotType.High, record);
                }

                foreach (var record in WeighedUploadStrategy.DueUploads(_db, large, fileSizeFilter: FileSizeFilter.LargeFile))
                {
                    found = true;
                    yield return new Slot(this, BySizeSlotType.Low, record);
                }
            }
            while (found);
        }

        public void ReleaseSlot(Slot slot)
        {
        }

        public void Dispose()
        {
        }
    }
}
