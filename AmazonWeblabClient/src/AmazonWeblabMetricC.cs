using System;
using System.Runtime.InteropServices;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Field order and sizes must match the native struct; Dimensions is embedded by value, not as
    /// a pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct AmazonWeblabMetricC
    {
        /// <summary>
        /// C string pointer for the metric type.
        /// </summary>
        public IntPtr MetricType;

        /// <summary>
        /// Value of the metric.
        /// </summary>
        public long Value;

        /// <summary>
        /// Dimensions of the metric.
        /// </summary>
        public MapBuf Dimensions;
    }
}
