using System;
using System.Runtime.InteropServices;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// C-compatible map entry for key-value pairs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MapEntry
    {
        /// <summary>
        /// Pointer to the key string.
        /// </summary>
        public IntPtr Key;

        /// <summary>
        /// Pointer to the value string.
        /// </summary>
        public IntPtr Value;
    }
}
