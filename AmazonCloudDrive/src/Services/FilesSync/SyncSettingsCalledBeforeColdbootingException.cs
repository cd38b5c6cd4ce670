/*
 * Exception whose constructors require a non-null message, and in the second overload a non-null
 * inner exception, throwing ArgumentNullException on null before the base constructor runs.
 */
using System;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public class SyncSettingsCalledBeforeColdbootingException : Exception
    {
        public SyncSettingsCalledBeforeColdbootingException(string message)
            : base(message ?? throw new ArgumentNullException(nameof(message)))
        { }

        public SyncSettingsCalledBeforeColdbootingException(string message, Exception inner)
            : base(message ?? throw new ArgumentNullException(nameof(message)),
                   inner ?? throw new ArgumentNullException(nameof(inner)))
        { }
    }
}
