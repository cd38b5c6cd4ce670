/*
 * Uploads diagnostic content to a fixed DET endpoint as an HTTP POST whose body is a single-part
 * MFBS/1.0 frame. Both upload paths check network availability before building anything, build the
 * request through CreateDetUploadRequest, and send it with the shared HttpClient, logging send
 * failures instead of throwing. The file-based path reads the whole file as text, deletes it when
 * it is empty or after a success status, and leaves it on disk otherwise. Derived classes set the
 * content type and upload tag through the constructor and can replace how file content is read.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Versioning;
using System.Text;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using IAppInfo = Amazon.CloudDrive.IAppInfo;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.Diagnostics.Spectator.Shared
{
    // ReSharper disable once InconsistentNaming
    [ExcludeFromCodeCoverage]
    public abstract class DetUploader : ILogUploader
    {
        public const string BaseAddress = "https://det-ta-g7g.example/DeviceEventProxy/DETLogServlet";
        public const char UnixNewLine = '\n';

        /// <summary>
        /// These are string values a derived class can pass as contentType; whichever one is passed
        /// is sent in the X-Content-Type header.
        /// </summary>
        public const string ContentTypeCrashReport = "CrashReport";
        public const string ContentTypeKindleLogFormat10 = "KindleLogFormat-1.0";
        public const string ContentTypeBinaryFile = "BinaryFile";
        public const string ContentTypeUserLogs = "Logs";

        /// <summary>
        /// The frame is a version line declaring one part, three part headers, a blank line, then
        /// the body; {0} takes the body's byte length and {1} the body itself.
        /// </summary>
        private const string MFBS_1_0_WITH_SINGLE_CONTENT = "MFBS/1.0 1\n" +
                                                            "Content-Name: Content\n" +
                                                            "Content-Encoding: text\n" +
                                                            "Content-Length: {0}\n\n" +
                                                            "{1}";

        private readonly IAppInfo _appInfo;
        private readonly HttpClient _httpClient;
        private readonly INetworkDetector _detector;

        private readonly string _contentType;
        private readonly string _uploadTag;

        /// <summary>
        /// No argument is null-checked here; uploadTag defaults to empty and is still sent as the
        /// X-Upload-Tag header when empty.
        /// </summary>
        protected DetUploader(HttpClient httpClient, IAppInfo appInfo, INetworkDetector detector, string contentType, string uploadTag = "")
        {
            _httpClient = httpClient;
            _appInfo = appInfo;
            _detector = detector;

            _contentType = contentType;
            _uploadTag = uploadTag;
        }

        /// <summary>
        /// This path overload wraps the path in a FileInfo and defers to the virtual overload, so a
        /// derived override covers both entry points.
        /// </summary>
        public async Task<(bool success, HttpRequestMessage? commandData, HttpResponseMessage? result)> Upload(string filePath)
        {
            if (filePath is null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            return await Upload(new FileInfo(filePath)).ConfigureAwait(false);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public virtual async Task<(bool Success, HttpRequestMessage? RequestMessage, HttpResponseMessage? ResponseMessage)>
            Upload(FileInfo fileInfo)
        {
            if (fileInfo is null)
            {
                throw new ArgumentNullException(nameof(fileInfo));
            }

            // A missing file reports failure without logging or touching the network.
            if (!fileInfo.Exists)
            {
                return (false, null, null);
            }

            var filePath = fileInfo.FullName;
            // An empty file counts as uploaded: it is deleted and success is returned with no
            // request or response.
            if (fileInfo.Length == 0)
            {
                fileInfo.Delete();
                App.Logger.Information("deleting log file {filePath} because it was empty", filePath);
                return (true, null, null);
            }

            if (!_detector.IsAvailable)
            {
                // Don't try to send if not connected to the network.
                return (false, null, null);
            }

            // Only IOException is caught inside CreateRequestAsync; any other exception from
            // opening or reading the file propagates to the caller, because this call sits outside
            // the try below.
            var request = await CreateRequestAsync(filePath).ConfigureAwait(false);

            if (request is null)
            {
                return (false, null, null);
            }

            // Success means a 2xx status; when the status is not a success or the send throws, the
            // file stays and the request and any response are still returned.
            var isSuccess = false;
            HttpResponseMessage? response = null;
            try
            {
                response = await _httpClient.SendAsync(request).ConfigureAwait(false);
                isSuccess = response.IsSuccessStatusCode;

                if (isSuccess)
                {
                    // Deleting only after a success status keeps the file on disk when the server
                    // rejects it.
                    fileInfo.Delete();
                }
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, "Failed to upload {0} to DET.", filePath);
            }

            return (isSuccess, request, response);
        }

        /// <summary>
        /// Appends key= followed by the first 8 hex digits of a fresh GUID and then name. For name
        /// app.log this gives something like key=3f2a9c1dapp.log, so each call's URI differs even
        /// for the same name.
        /// </summary>
        public static Uri GetUri(string name, string baseAddress)
        {
            if (name is null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (baseAddress is null)
            {
                throw new ArgumentNullException(nameof(baseAddress));
            }

            var uriBuilder = new UriBuilder(baseAddress);
            var queryStringToAppend = "key=" + Guid.NewGuid().ToString("n").Substring(0, 8) + name;
            // UriBuilder.Query includes its leading '?', so Substring(1) drops it before the join
            // with '&'. BaseAddress has no query, so for it the else branch runs.
            if (!string.IsNullOrWhiteSpace(uriBuilder.Query))
            {
                uriBuilder.Query = uriBuilder.Query.Substring(1) + "&" + queryStringToAppend;
            }
            else
            {
                uriBuilder.Query = queryStringToAppend;
            }

            return uriBuilder.Uri ?? throw new InvalidOperationException("Missing URI for det upload");
        }

        /// <summary>
        /// This returns null only when reading fails with IOException, which Upload(FileInfo) turns
        /// into a failed result.
        /// </summary>
        private async Task<HttpRequestMessage?> CreateRequestAsync(string filePath)
        {
            var fileName = System.IO.Path.GetFileName(filePath);
            try
            {
                using var contentStream = await GetContentStream(filePath).ConfigureAwait(false);
                using var contentReader = new StreamReader(contentStream, Constants.UTF8NoBOM);

                // The whole file is loaded into one string before framing, so file size bounds
                // memory use.
                var content = await contentReader.ReadToEndAsync().ConfigureAwait(false);

                return CreateDetUploadRequest(fileName, content);
            }
            catch (IOException ex)
            {
                App.Logger.Error(ex, "Failed to upload {0} to DET.", filePath);
                return null;
            }
        }

        protected virtual Task<Stream> GetContentStream(string filePath)
        {
            // This is here to assist mocking
            return Task.FromResult((Stream)File.OpenRead(filePath));
        }

        /// <summary>
        /// Content-Length is the UTF-8 byte count of contentToUpload. The device and app identity go
        /// in X- headers, not in the body.
        /// </summary>
        internal HttpRequestMessage CreateDetUploadRequest(string fileName, string contentToUpload)
        {
            // The count is in bytes, not characters: for héllo it is 6 while the string holds 5
            // characters, so the frame header matches what GetBytes writes below.
            var contentLength = Constants.UTF8NoBOM.GetByteCount(contentToUpload);

            var content = string.Format(
                CultureInfo.CurrentCulture,
                MFBS_1_0_WITH_SINGLE_CONTENT,
                contentLength,
                contentToUpload);

            var request = new HttpRequestMessage(HttpMethod.Post, GetUri(fileName, BaseAddress));
            request.Headers.Add("User-Agent", _appInfo.HttpUserAgentName);

            var byteContent = new ByteArrayContent(Constants.UTF8NoBOM.GetBytes(content));
            request.Content = byteContent;
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("text/plain");

            request.Headers.Add("X-DSN", _appInfo.DeviceSerialId);
            request.Headers.Add("X-DeviceType", _appInfo.DeviceTypeId);
            request.Headers.Add("X-DeviceFirmwareVersion", _appInfo.Version);
            request.Headers.Add("X-Content-Type", _contentType);
            request.Headers.Add("X-Upload-Tag", _uploadTag);

            return request;
        }

        /// <exception cref="ArgumentNullException">Thrown when <paramref name="fileName"/> is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="contentToUpload"/> is null.</exception>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public async Task<(HttpRequestMessage?, HttpResponseMessage?)> Upload(string fileName, string contentToUpload)
        {
            if (fileName is null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (contentToUpload is null)
            {
                throw new ArgumentNullException(nameof(contentToUpload));
            }

            // This overload has no success flag and deletes nothing. A null response means the
            // network was unavailable or the send threw; the caller must check the status of a
            // non-null response.
            if (!_detector.IsAvailable)
            {
                return (null, null);
            }

            var request = CreateDetUploadRequest(fileName, contentToUpload);
            if (request is null)
            {
                return (null, null);
            }

            HttpResponseMessage? response = null;
            try
            {
                response = await _httpClient.SendAsync(request).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, "Failed to upload {0} to DET.", fileName);
            }

            return (request, response);
        }
    }
}
