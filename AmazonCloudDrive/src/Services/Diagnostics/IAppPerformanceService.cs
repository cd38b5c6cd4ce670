/*
 * Exposes process diagnostics as nested read-only interfaces: the service gives Diagnostics, which
 * gives Processor and Memory readings. Every reading is a nullable float, so any value may be
 * null.
 */
using System.Collections.Concurrent;

namespace Amazon.CloudDrive.Services.Diagnostics;

public interface IAppPerformanceService
{
    IDiagnostics Diagnostics { get; }

}

public interface IDiagnostics
{
    IProcessor Processor { get; }

    IMemory Memory { get; }

}

public interface IMemory
{
    float? PrivateBytes { get; }
    float? VirtualBytes { get; }
    float? WorkingSetBytes { get; }

}

public interface IProcessor
{
    float? TimePercentage { get; }
    float? HandleCount { get; }
    float? ThreadCount { get; }

}
