using System;
using System.Runtime.InteropServices;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Foreign logger function pointer type.
    /// </summary>
    /// <param name="args">Foreign logger function args struct</param>
    /// <param name="context">Optional context pointer</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void ForeignLoggerFn(AmazonWeblabLoggerArgs args, IntPtr context);
}
