/*
 * Disposable handler that reports whether its condition is satisfied.
 */
using System;

namespace Amazon.CloudDrive.Services.Events;

public interface IConditionalEventHandler : IDisposable
{
    bool IsSatisfied();
}
