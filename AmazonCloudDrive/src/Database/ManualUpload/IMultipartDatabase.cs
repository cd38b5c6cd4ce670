/*
 * Declares storage for the parts of multipart uploads, keyed by node id, upload id and part
 * number. Every result is nullable, including the bool and int results of save and delete, so
 * callers must handle null.
 */
using System.Collections.Generic;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.Database.ManualUpload;

public interface IMultipartDatabase
{
    [CanBeNull]
    public IReadOnlyCollection<MultipartUploadRecord>? GetAllParts( string nodeId, string uploadId, TransferStatus? status = null );

    [CanBeNull]
    public MultipartUploadRecord? GetSpecificPart( string nodeId, string uploadId, int partId );

    [CanBeNull]
    public bool? SaveMultipartUploadRecord( MultipartUploadRecord record );

    [CanBeNull]
    public bool? DeleteMultipartUploadRecord( MultipartUploadRecord record );

    [CanBeNull]
    public int? DeleteAllParts( string nodeId, string uploadId );

    public int? TryDeleteObsoleteParts();
}
