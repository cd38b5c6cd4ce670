/*
 * Wraps a native NSError as a .NET exception, forwarding Message, Data, HelpLink, Code and Domain
 * to the wrapped error so handlers and loggers see the native details.
 */
namespace Amazon.CloudDrive.Infrastructure
{
    using System;
    using System.Collections;
    using Foundation;
    using Newtonsoft.Json;

    public class AmazonNSErrorException : Exception
    {
        public AmazonNSErrorException(NSError error)
        {
            if (error == null)
            {
                throw new ArgumentNullException(nameof(error));
            }

            Error = error;
        }

        /// <summary>
        /// Excluded from JSON so serializing the exception skips the native object while the
        /// forwarded members remain.
        /// </summary>
        [JsonIgnore]
        public NSError Error { get; }

        public nint Code
        {
            get { return Error.Code; }
        }

        public override IDictionary Data
        {
            get { return Error.UserInfo; }
        }

        public string Domain
        {
            get { return Error.Domain; }
        }

        public override string HelpLink
        {
            get { return Error.HelpAnchor; }
        }

        public override string Message
        {
            get { return Error.LocalizedDescription; }
        }
    }
}
