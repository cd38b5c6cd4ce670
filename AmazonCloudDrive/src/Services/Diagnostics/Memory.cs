/*
 * Reports the current process's private, virtual and working-set memory in bytes, with each getter
 * refreshing the process snapshot before it reads.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.Diagnostics
{
    [ExcludeFromCodeCoverage]
    public sealed class Memory : Diagnostic, IMemory
    {
        private readonly Process _process;

        public Memory()
        {
            // One Process object is kept and reused, and Process caches its values, so the Refresh
            // calls in the getters are what make each read current.
            _process = Process.GetCurrentProcess();
        }

        /// <summary>
        /// Raw byte counts; MB scaling happens in the aggregation.
        /// </summary>
        public float? PrivateBytes { get { _process.Refresh(); return _process.PrivateMemorySize64; } }

        public float? VirtualBytes { get { _process.Refresh(); return _process.VirtualMemorySize64; } }

        public float? WorkingSetBytes { get { _process.Refresh(); return _process.WorkingSet64; } }
    }
}
