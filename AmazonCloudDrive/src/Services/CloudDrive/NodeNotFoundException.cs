/*
 * Exception built from a message alone or from a message plus an inner exception, and excluded
 * from code coverage measurement.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive;

[ExcludeFromCodeCoverage]
public class NodeNotFoundException : Exception
{
    public NodeNotFoundException(string message)
        : base(message)
    {
    }

    public NodeNotFoundException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
