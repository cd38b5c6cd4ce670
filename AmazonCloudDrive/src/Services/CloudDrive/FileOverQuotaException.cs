using System;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The file does not fit in the quota left on the account.
    /// </summary>
    public class FileOverQuotaException : Exception
    {
        public FileOverQuotaException() : base("The file puts the account over quota.")
        {
        }
    }
}
