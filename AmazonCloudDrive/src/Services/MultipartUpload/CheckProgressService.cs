/*
 * Fetches the progress of one multipart upload and turns a failed response into an exception. It
 * needs both ids, passes them with the cancellation token to the multipart upload service, and
 * returns only the response's data. A failed status is thrown as the exception built from the
 * response, and a successful response with no data is also thrown, so a caller either gets data or
 * an exception.
 */
using Amazon.CloudDrive.Services.MultipartUpload.Model;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    /// <summary>
    /// Checks the progress of a multipart upload
    /// </summary>
    public class CheckProgressService : ICheckProgressService
    {
        #region Properties

        private readonly IMultipartUploadService _multipartUploadService;

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Setup CheckProgressService
        /// </summary>
        public CheckProgressService(IMultipartUploadService multipartUploadService)
        {
            _multipartUploadService = multipartUploadService ?? throw new ArgumentNullException(nameof(multipartUploadService));
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Get the upload progress, throws if the request failed
        /// </summary>
        public async Task<GetMultipartUploadProgressResponse> GetUploadStatus(string nodeId, string uploadId, CancellationToken cancellationToken)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId));
            }

            if (uploadId == null)
            {
                throw new ArgumentNullException(nameof(uploadId));
            }

            // ConfigureAwait(false) lets the rest of the method run without returning to the
            // caller's captured context.
            var response = await _multipartUploadService.GetMultipartUploadProgress(nodeId, uploadId, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw response.ToException(null);
            }

            // A successful status code alone is not enough: null data is treated as an error
            // rather than returned to the caller.
            return response.Data ?? throw new InvalidOperationException("The upload progress response has no data.");
        }

        #endregion Methods
    }
}
