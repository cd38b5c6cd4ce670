/*
 * Models a node's upload resume status and adds extension checks over AmazonHttpResponse. Each
 * check reads UploadState and, for most of them, compares ExpectedMd5 with the caller's current
 * MD5. Callers combine these to choose between resuming, completing, retrying or starting over.
 * State values are matched with ordinal, case-sensitive string equality.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class GetNodeResumeResponse
    {
        public GetNodeResumeResponse()
        {
        }

        [JsonProperty("uploadState")]
        public string UploadState { get; set; }

        [JsonProperty("nodeId")]
        public string NodeId { get; set; }

        [JsonProperty("contentLink")]
        public Uri ContentLink { get; set; }

        [JsonProperty("receivedBytes")]
        public long ReceivedBytes { get; set; }

        [JsonProperty("expectedBytes")]
        public long ExpectedBytes { get; set; }

        [JsonProperty("expectedMd5")]
        public string ExpectedMd5 { get; set; }

        [JsonProperty("started")]
        public DateTimeOffset Started { get; set; }
    }

    /// <summary>
    /// Every method throws on a null response before reading it. A response whose Data is null
    /// yields a null state, which matches none of the state strings.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class NodeResumeStateResponseExtensions
    {
        /// <summary>
        /// True only for the exact state RETRY_LATER; the MD5 is not consulted.
        /// </summary>
        public static bool IsRetryLater(this AmazonHttpResponse<GetNodeResumeResponse> response)
        {
            if (response == null) throw new ArgumentNullException(nameof(response), "[NullGuard] response is null.");
            return response?.Data?.UploadState == "RETRY_LATER";
        }

        /// <summary>
        /// Requires state READY_FOR_COMPLETION and an ExpectedMd5 equal to currentMD5. A null
        /// ExpectedMd5 never equals the non-null currentMD5, so it gives false.
        /// </summary>
        public static bool IsCompleting(this AmazonHttpResponse<GetNodeResumeResponse> response, string currentMD5)
        {
            if (response == null) throw new ArgumentNullException(nameof(response), "[NullGuard] response is null.");
            if (currentMD5 == null) throw new ArgumentNullException(nameof(currentMD5), "[NullGuard] currentMD5 is null.");
            if (response?.Data?.UploadState != "READY_FOR_COMPLETION")
            {
                return false;
            }
            return (response?.Data?.ExpectedMd5 == currentMD5);
        }

        /// <summary>
        /// Same pattern with state FAILED: false unless the server's MD5 matches currentMD5.
        /// </summary>
        public static bool IsFailed(this AmazonHttpResponse<GetNodeResumeResponse> response, string currentMD5)
        {
            if (response == null) throw new ArgumentNullException(nameof(response), "[NullGuard] response is null.");
            if (currentMD5 == null) throw new ArgumentNullException(nameof(currentMD5), "[NullGuard] currentMD5 is null.");
            if (response?.Data?.UploadState != "FAILED")
            {
                return false;
            }
            return (response?.Data?.ExpectedMd5 == currentMD5);
        }

        /// <summary>
        /// Same pattern with state COMPLETED, gated on a matching MD5.
        /// </summary>
        public static bool IsCompleted(this AmazonHttpResponse<GetNodeResumeResponse> response, string currentMD5)
        {
            if (response == null) throw new ArgumentNullException(nameof(response), "[NullGuard] response is null.");
            if (currentMD5 == null) throw new ArgumentNullException(nameof(currentMD5), "[NullGuard] currentMD5 is null.");
            if (response?.Data?.UploadState != "COMPLETED")
            {
                return false;
            }
            return (response?.Data?.ExpectedMd5 == currentMD5);
        }

        /// <summary>
        /// Can be true only when idType is NodeId and the state is COMPLETED, FAILED or EXPIRED;
        /// all other id types and states give false.
        /// </summary>
        public static bool ShouldIgnoreResumeState(this AmazonHttpResponse<GetNodeResumeResponse> response, string currentMD5, CloudDriveIdType idType)
        {
            if (response == null) throw new ArgumentNullException(nameof(response), "[NullGuard] response is null.");
            if (currentMD5 == null) throw new ArgumentNullException(nameof(currentMD5), "[NullGuard] currentMD5 is null.");
            if (idType == CloudDriveIdType.NodeId)
            {
                string uploadState = response?.Data?.UploadState;
                if ((uploadState == "COMPLETED") || (response?.Data?.UploadState == "FAILED") || (response?.Data?.UploadState == "EXPIRED"))
                {
                    // True when the MD5 differs, so the recorded state belongs to other content.
                    // For example, COMPLETED with ExpectedMd5 "a" and currentMD5 "b" gives true;
                    // with "b" and "b" it gives false.
                    return response?.Data?.ExpectedMd5 != currentMD5;
                }
            }

            return false;
        }

        /// <summary>
        /// Requires state IN_PROGRESS and a matching MD5, as the other state checks do.
        /// </summary>
        public static bool IsResumable(this AmazonHttpResponse<GetNodeResumeResponse> response, string currentMD5)
        {
            if (response == null) throw new ArgumentNullException(nameof(response), "[NullGuard] response is null.");
            if (currentMD5 == null) throw new ArgumentNullException(nameof(currentMD5), "[NullGuard] currentMD5 is null.");
            if (response?.Data?.UploadState != "IN_PROGRESS")
            {
                return false;
            }
            return (response?.Data?.ExpectedMd5 == currentMD5);
        }

        /// <summary>
        /// True as soon as Data carries a NodeId or any UploadState at all, known states included.
        /// It is false only when Data is null or both fields are null.
        /// </summary>
        public static bool IsInUnknownResumableState(this AmazonHttpResponse<GetNodeResumeResponse> response)
        {
            if (response == null) throw new ArgumentNullException(nameof(response), "[NullGuard] response is null.");
            if (response?.Data?.NodeId != null)
            {
                return true;
            }
            else
            {
                return response?.Data?.UploadState != null;
            }
        }

        /// <summary>
        /// True only for the exact state EXPIRED, without an MD5 check.
        /// </summary>
        public static bool IsResumeExpired(this AmazonHttpResponse<GetNodeResumeResponse> response)
        {
            if (response == null) throw new ArgumentNullException(nameof(response), "[NullGuard] response is null.");
            return (response?.Data?.UploadState == "EXPIRED");
        }
    }
}
