using System;
using System.Runtime.InteropServices;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Foreign network delegate function pointer type.
    /// </summary>
    /// <param name="args">Foreign network delegate function args struct</param>
    /// <param name="context">Optional context pointer</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void ForeignNetworkDelegate(AmazonWeblabNetworkDelegateArgs args, IntPtr context);
}
