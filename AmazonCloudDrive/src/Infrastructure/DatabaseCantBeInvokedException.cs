/*
 * Defines an exception that carries only a message. The NullGuard attribute adds argument checks,
 * so a null message is rejected.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using NullGuard;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Amazon.CloudDrive.Infrastructure
{
    [NullGuard(ValidationFlags.Arguments)]
    [ExcludeFromCodeCoverage]
    public class DatabaseCantBeInvokedException : Exception
    {
        public DatabaseCantBeInvokedException([NotNull] string message) : base(message)
        {
        }
    }
}
