using System.Net;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Status codes the client sets itself when no usable answer came back (7xx, never sent by the
    /// service).
    /// </summary>
    public static class ErrorCode
    {
        /// <summary>The answer could not be read as the expected content.</summary>
        public const HttpStatusCode InvalidServiceResponseContent = (HttpStatusCode)700;

        /// <summary>A success status came with no body.</summary>
        public const HttpStatusCode InvalidServiceResponse = (HttpStatusCode)701;

        /// <summary>The request never reached the service.</summary>
        public const HttpStatusCode NetworkError = (HttpStatusCode)702;
    }
}
