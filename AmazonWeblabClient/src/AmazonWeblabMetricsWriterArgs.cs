using System;
using System.Runtime.InteropServices;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Sequential layout mirrors the native args; MetricsLen counts AmazonWeblabMetricC elements in
    /// the Metrics array.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct AmazonWeblabMetricsWriterArgs
    {
        /// <summary>
        /// Pointer to an array of `AmazonWeblabMetricC` structs.
        /// </summary>
        public IntPtr Metrics;

        /// <summary>
        /// Length of the array pointed to by `Metrics`.
        /// </summary>
        public nuint MetricsLen; // Represents usize in C/Rust
    }
}
