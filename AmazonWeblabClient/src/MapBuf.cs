using System;
using System.Runtime.InteropServices;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// C-compatible map structure for key-value pairs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MapBuf
    {
        /// <summary>
        /// Length of the map buffer.
        /// </summary>
        public nuint Len;

        /// <summary>
        /// Pointer to the map data.
        /// </summary>
        public IntPtr Data;
    }
}
