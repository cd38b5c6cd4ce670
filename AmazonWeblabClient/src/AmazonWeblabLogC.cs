using System;
using System.Runtime.InteropServices;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Sequential layout must match the native struct field order exactly; Message points to native
    /// memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct AmazonWeblabLogC
    {
        /// <summary>
        /// Log level of the message.
        /// </summary>
        public AmazonWeblabLogLevel Level;

        /// <summary>
        /// C string pointer containing the message.
        /// </summary>
        public IntPtr Message;
    }
}
