/*
 * Exception type with the three usual constructors: none, message only, and message with inner
 * exception; each passes its arguments to the base Exception.
 */
using System;

namespace Amazon.CloudDrive.UI.CampaignWindow
{
    public class UserCookieServiceCallFailedException : Exception
    {
        public UserCookieServiceCallFailedException()
        {
        }

        public UserCookieServiceCallFailedException(string message) : base(message)
        {
        }

        public UserCookieServiceCallFailedException(string message,
            Exception innerException) : base(message, innerException)
        {
        }
    }
}
