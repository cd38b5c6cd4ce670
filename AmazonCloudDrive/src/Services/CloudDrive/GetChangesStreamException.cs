/*
 * Exception that wraps an inner exception together with a message, and is excluded from code
 * coverage measurement.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive;

[ExcludeFromCodeCoverage]
public class GetChangesStreamException: Exception
{
    public GetChangesStreamException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
