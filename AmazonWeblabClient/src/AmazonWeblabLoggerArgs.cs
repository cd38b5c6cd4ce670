using System;
using System.Runtime.InteropServices;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Logs and LogsLen must stay in this order; LogsLen counts structs, not bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct AmazonWeblabLoggerArgs
    {
        /// <summary>
        /// Pointer to an array of `AmazonWeblabLogC` structs.
        /// </summary>
        public IntPtr Logs;

        /// <summary>
        /// Length of the array pointed to by `Logs`.
        /// </summary>
        public nuint LogsLen; // Represents usize in C/Rust
    }
}
