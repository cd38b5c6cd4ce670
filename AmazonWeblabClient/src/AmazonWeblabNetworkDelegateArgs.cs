using System;
using System.Runtime.InteropServices;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// The field order must match the native struct exactly. Context must be handed back unchanged
    /// to amazon_weblab_c_api_complete_network_request, which clears it, so each context can
    /// complete only once.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct AmazonWeblabNetworkDelegateArgs
    {
        /// <summary>
        /// String pointer for the request url.
        /// </summary>
        public IntPtr Url;

        /// <summary>
        /// String pointer for the request file path.
        /// </summary>
        public IntPtr FilePath;

        /// <summary>
        /// MapBuf containing the request headers.
        /// </summary>
        public MapBuf Headers;

        /// <summary>
        /// Opaque pointer containing weblab internal context. Do not alter this pointer.
        /// </summary>
        public IntPtr Context;
    }
}
