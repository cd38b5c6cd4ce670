/*
 * Contract with one parameterless Aggregate step that returns nothing.
 */
using System.Collections.Concurrent;

namespace Amazon.CloudDrive.Services.Diagnostics;

public interface IAggregator
{
    void Aggregate();
}
