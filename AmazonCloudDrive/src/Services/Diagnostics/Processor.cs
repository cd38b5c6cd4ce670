/*
 * Reports the current process's CPU usage, handle count and thread count.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.Diagnostics
{
    [ExcludeFromCodeCoverage]
    public sealed class Processor : Diagnostic, IProcessor
    {
        private readonly Process _process;
        private TimeSpan _lastCpuTime;
        private DateTime _lastCheckTime;
        private const double MinimumTimeBetweenCallsInMilliseconds = 500;
        private float? _lastTimePercentage;

        public Processor()
        {
            _process = Process.GetCurrentProcess();
        }

        public float? TimePercentage
        {
            get
            {
                try
                {
                    var cpuTime = _process.TotalProcessorTime;
                    var checkTime = DateTime.Now;
                    var elapsedCpuTime = (cpuTime - _lastCpuTime).TotalMilliseconds;
                    var elapsedCheckTime = (checkTime - _lastCheckTime).TotalMilliseconds;
                    // CPU usage is the growth in processor time divided by the wall-clock time
                    // between reads; for example, 1500 ms of CPU over 1000 ms gives 150. Reads
                    // less than 500 ms apart return the previous value and keep the old baseline.
                    if (elapsedCheckTime < MinimumTimeBetweenCallsInMilliseconds)
                    {
                        return _lastTimePercentage;
                    }
                    _lastTimePercentage = (float)(elapsedCpuTime / elapsedCheckTime * 100);
                    _lastCheckTime = checkTime;
                    _lastCpuTime = cpuTime;
                    return _lastTimePercentage;
                }
                catch (Exception)
                {
                }

                // A failed read keeps the baseline and returns the last value, which is null if no
                // read has ever succeeded.
                return _lastTimePercentage;
            }
        }

        /// <summary>
        /// Refresh runs first so that the value is not one cached by the Process object.
        /// </summary>
        public float? HandleCount { get { _process.Refresh(); return _process.HandleCount; } }

        public float? ThreadCount { get { _process.Refresh(); return _process.Threads.Count; } }
    }
}
