/*
 * Declares how the parts of a multipart upload are handled as MultipartUploadRecord rows keyed by
 * node id and upload id. Parts are built from a total size and a part size, read back with an
 * optional TransferStatus filter, and updated or deleted in bulk. A content stream can be opened
 * for one part of an UploadRecord.
 */
using System.Collections.Generic;
using System.IO;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.MultipartUpload.Model;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    public interface IPartCoordinator
    {
        IList<MultipartUploadRecord> CreateParts(string nodeId, string uploadId, long totalSize, long partSize);
        MultipartUploadRecord CreateAndSavePart(string nodeId, string uploadId, int partId, long totalSize,
            long partSize);
        /// <summary>
        /// The status filter defaults to null, so callers may leave it out.
        /// </summary>
        IEnumerable<MultipartUploadRecord> GetParts(
            string nodeId,
            string uploadId,
            TransferStatus? status = null);
        bool UpdateParts(
            IEnumerable<MultipartUploadRecord> multipartUploadRecords);
        bool DeleteParts(
            IEnumerable<MultipartUploadRecord> multipartUploadRecords);
        Stream ContentStreamForPart(
            UploadRecord uploadRecord,
            MultipartUploadRecord multipartUploadRecord);
        /// <summary>
        /// Returns a nullable int, unlike the bool results of the bulk update and delete methods.
        /// </summary>
        int? DeleteAllParts(
            string nodeId,
            string uploadId);
    }
}
