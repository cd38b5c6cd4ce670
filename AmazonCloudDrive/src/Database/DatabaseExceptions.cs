/*
 * Exception types for the database layer, each with the usual four constructors: none, a message,
 * a message with an inner exception, and the protected serialization constructor that
 * [Serializable] needs. Both derive from TimeoutException, so a catch for TimeoutException also
 * catches DatabaseAlreadyInTransaction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using DynamicData;
using JetBrains.Annotations;
using SQLite;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Amazon.CloudDrive.Database;

[Serializable]
[ExcludeFromCodeCoverage]
public class DatabaseWriteLockTimeoutException : TimeoutException
{
    public DatabaseWriteLockTimeoutException()
    {
    }

    public DatabaseWriteLockTimeoutException([NotNull] string message) : base(message)
    {
    }

    public DatabaseWriteLockTimeoutException([NotNull] string message, [NotNull] Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// Binary serialization uses this to rebuild the exception from stored data; it only forwards
    /// to the base.
    /// </summary>
    protected DatabaseWriteLockTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}

[Serializable]
[ExcludeFromCodeCoverage]
public class DatabaseAlreadyInTransaction : TimeoutException
{
    public DatabaseAlreadyInTransaction()
    {
    }

    public DatabaseAlreadyInTransaction([NotNull] string message) : base(message)
    {
    }

    public DatabaseAlreadyInTransaction([NotNull] string message, [NotNull] Exception innerException) : base(message,
        innerException)
    {
    }

    protected DatabaseAlreadyInTransaction(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}
