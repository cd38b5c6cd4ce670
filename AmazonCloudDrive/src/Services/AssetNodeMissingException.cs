/*
 * Defines an exception that carries only a message and is excluded from code coverage measurement.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services
{
    [ExcludeFromCodeCoverage]
    public class AssetNodeMissingException : Exception
    {
        public AssetNodeMissingException(string message)
            : base(message)
        {
        }
    }
}
