using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    /// <summary>
    /// Splits a file into numbered parts (1, 2, ...) of partSize bytes, the last one shorter, keeps
    /// them in the multipart database and opens the bytes of one part for sending.
    /// </summary>
    public class PartCoordinator : IPartCoordinator
    {
        private readonly IMultipartDatabase _multipartDatabase;

        public PartCoordinator(IMultipartDatabase multipartDatabase)
        {
            _multipartDatabase = multipartDatabase ?? throw new ArgumentNullException(nameof(multipartDatabase));
        }

        /// <summary>
        /// ceil(totalSize / partSize) parts, at least one. For example 10 MB in 4 MB parts gives
        /// parts of 4, 4 and 2 MB at offsets 0, 4 and 8 MB.
        /// </summary>
        public IList<MultipartUploadRecord> CreateParts(string nodeId, string uploadId, long totalSize, long partSize)
        {
            if (partSize <= 0) throw new ArgumentOutOfRangeException(nameof(partSize));
            var count = Math.Max(1, (int)((totalSize + partSize - 1) / partSize));
            return Enumerable.Range(1, count)
                .Select(partId => CreateAndSavePart(nodeId, uploadId, partId, totalSize, partSize))
                .ToList();
        }

        public MultipartUploadRecord CreateAndSavePart(string nodeId, string uploadId, int partId, long totalSize, long partSize)
        {
            var offset = (partId - 1) * partSize;
            var now = DateTimeOffset.Now;
            var part = new MultipartUploadRecord
            {
                NodeId = nodeId,
                UploadId = uploadId,
                PartId = partId,
                Offset = offset,
                Size = Math.Max(0, Math.Min(partSize, totalSize - offset)),
                Status = TransferStatus.Waiting,
                CreatedDate = now,
                ModifiedDate = now
            };
            _multipartDatabase.SaveMultipartUploadRecord(part);
            return part;
        }

        public IEnumerable<MultipartUploadRecord> GetParts(string nodeId, string uploadId, TransferStatus? status = null)
        {
            return (IEnumerable<MultipartUploadRecord>)_multipartDatabase.GetAllParts(nodeId, uploadId, status)
                   ?? Array.Empty<MultipartUploadRecord>();
        }

        public bool UpdateParts(IEnumerable<MultipartUploadRecord> multipartUploadRecords)
        {
            var saved = true;
            foreach (var part in multipartUploadRecords)
            {
                part.ModifiedDate = DateTimeOffset.Now;
                saved &= _multipartDatabase.SaveMultipartUploadRecord(part) == true;
            }
            return saved;
        }

        public bool DeleteParts(IEnumerable<MultipartUploadRecord> multipartUploadRecords)
        {
            var deleted = true;
            foreach (var part in multipartUploadRecords)
            {
                deleted &= _multipartDatabase.DeleteMultipartUploadRecord(part) == true;
            }
            return deleted;
        }

        /// <summary>
        /// The part's bytes of the file, read from its own handle; disposing the stream closes the
        /// file.
        /// </summary>
        public Stream ContentStreamForPart(UploadRecord uploadRecord, MultipartUploadRecord multipartUploadRecord)
        {
            var file = new FileStream(uploadRecord.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            return new PartStream(file, multipartUploadRecord.Offset, multipartUploadRecord.Size);
        }

        public int? DeleteAllParts(string nodeId, string uploadId)
        {
            return _multipartDatabase.DeleteAllParts(nodeId, uploadId);
        }
    }
}
