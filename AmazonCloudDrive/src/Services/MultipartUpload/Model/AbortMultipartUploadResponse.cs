/*
 * Abort answer that carries only the node and upload ids.
 */
namespace Amazon.CloudDrive.Services.MultipartUpload.Model
{
    public class AbortMultipartUploadResponse : MultipartUploadResponse
    {
    }
}
