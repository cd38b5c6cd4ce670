/*
 * Lists the lifecycle states of a multipart upload. Each member's EnumMember value is the
 * UPLOAD_-prefixed string that a serializer honoring EnumMember writes and reads in place of the
 * member name.
 */
using System.Runtime.Serialization;

namespace Amazon.CloudDrive.Services.MultipartUpload.Model
{
    public enum MultipartUploadStatus
    {
        [EnumMember(Value = "UPLOAD_IN_PROGRESS")]
        InProgress,

        [EnumMember(Value = "UPLOAD_COMPLETING")]
        Completing,

        [EnumMember(Value = "UPLOAD_SUCCEEDED")]
        Succeeded,

        [EnumMember(Value = "UPLOAD_FAILED")]
        Failed,
        
        [EnumMember(Value = "UPLOAD_ABORTED")]
        Aborted,
        
        [EnumMember(Value = "UPLOAD_EXPIRED")]
        Expired
    }
}
