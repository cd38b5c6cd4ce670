using System;
using System.Runtime.InteropServices;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Event subscriber function pointer type.
    /// </summary>
    /// <param name="context">Optional context pointer</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void ForeignEventSubscriber(IntPtr context);
}
