using System;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The service did not answer in time.
    /// </summary>
    public class RequestTimeoutException : Exception
    {
        public RequestTimeoutException() : base("The request timed out.")
        {
        }
    }
}
