using System;
using System.Runtime.InteropServices;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Foreign metrics writer function pointer type.
    /// </summary>
    /// <param name="args">Foreign metrics writer function args struct</param>
    /// <param name="context">Optional context pointer</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void ForeignMetricsWriterFn(AmazonWeblabMetricsWriterArgs args, IntPtr context);
}
