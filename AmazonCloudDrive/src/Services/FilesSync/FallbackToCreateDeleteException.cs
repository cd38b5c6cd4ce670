/*
 * Defines an exception type that carries a message and, optionally, an inner exception, both
 * passed unchanged to Exception.
 */
using System;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public class FallbackToCreateDeleteException : Exception
    {
        public FallbackToCreateDeleteException(string message) : base(message) {}
        public FallbackToCreateDeleteException(string message, Exception innerException) : base(message, innerException) {}
    }
}
