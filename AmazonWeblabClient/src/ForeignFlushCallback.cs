using System;
using System.Runtime.InteropServices;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Foreign flush function pointer type.
    /// </summary>
    /// <param name="args">Args that we provide to the caller of AmazonWeblabCApiFlush.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void ForeignFlushCallback(IntPtr args);
}
