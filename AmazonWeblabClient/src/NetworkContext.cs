using System.Runtime.InteropServices;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Network context structure for tracking network request state.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NetworkContext
    {
        /// <summary>
        /// Integer ID assigned by Rust to correlate with the associated Rust-side future
        /// </summary>
        public nuint DelegateRef;
    }
}
