/*
 * Maps one row of the upload_parts table, describing a single part of a multipart upload by part
 * number, node, upload id, byte offset and size, checksum and transfer status. Equality looks only
 * at which part a row describes, not at its data.
 */
using System;
using SQLite;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    [Table("upload_parts")]
    public class MultipartUploadRecord : IEquatable<MultipartUploadRecord>
    {
        [Column("id"), PrimaryKey, AutoIncrement]
        public long Id { get; set; }

        [Column("part_id"), Indexed(Name = "IX_multipart_part_id")]
        public int PartId { get; set; }

        [Column("node_id"), Indexed(Name = "IX_multipart_node_id")]
        public string NodeId { get; set; }

        [Column("upload_id"), Indexed(Name = "IX_multipart_upload_id")]
        public string UploadId { get; set; }

        [Column("size")]
        public long Size { get; set; }

        [Column("offset")]
        public long Offset { get; set; }

        [Column("md5")]
        public string Md5 { get; set; }

        [Column("status")]
        public TransferStatus Status { get; set; }

        [Column("created_date")]
        public DateTimeOffset CreatedDate { get; set; }

        [Column("modified_date")]
        public DateTimeOffset ModifiedDate { get; set; }


        /// <summary>
        /// Two records are equal when PartId, NodeId and UploadId all match; Id, size, offset,
        /// checksum, status and dates are ignored, so rows with different keys or data can still be
        /// equal. A null argument throws instead of returning false.
        /// </summary>
        public bool Equals(MultipartUploadRecord other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            if (this.PartId != other.PartId)
            {
                return false;
            }

            if (this.NodeId != other.NodeId)
            {
                return false;
            }

            if (this.UploadId != other.UploadId)
            {
                return false;
            }
            return true;            
        }
    }
}
