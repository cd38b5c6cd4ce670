using System;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Database;

/// <summary>
/// Raised when a statement still fails with a busy or locked database after its retries; the last
/// SQLiteException is the inner exception.
/// </summary>
public class DatabaseRetryFailedException : Exception
{
    public DatabaseRetryFailedException([NotNull] string message, [NotNull] Exception innerException) : base(message, innerException)
    {
    }
}
