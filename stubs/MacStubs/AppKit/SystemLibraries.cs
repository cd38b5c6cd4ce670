// Stands in for the macOS system libraries the app imports (libSystem, LaunchServices, CoreFoundation): routes them to this machine's libc where it can.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace AppKit
{
    /// <summary>
    /// libSystem.dylib is routed to Linux libc, whose getxattr/setxattr/removexattr take the same
    /// leading arguments (the extra macOS position/options arguments are ignored by the callee).
    /// Entry points libc lacks (chflags, __error) and LaunchServices/CoreFoundation stay
    /// unresolved, so their calls throw EntryPointNotFoundException/DllNotFoundException.
    /// </summary>
    internal static class SystemLibraries
    {
        static readonly HashSet<System.Reflection.Assembly> Routed = new HashSet<System.Reflection.Assembly>();

        public static void Route(System.Reflection.Assembly assembly)
        {
            if (assembly == null || !OperatingSystem.IsLinux()) return;
            lock (Routed)
            {
                if (!Routed.Add(assembly)) return;
                try { NativeLibrary.SetDllImportResolver(assembly, Resolve); }
                catch (InvalidOperationException) { }
            }
        }

        static IntPtr Resolve(string libraryName, System.Reflection.Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (libraryName.EndsWith("libSystem.dylib", StringComparison.Ordinal) || libraryName.EndsWith("libSystem.B.dylib", StringComparison.Ordinal))
            {
                if (NativeLibrary.TryLoad("libc.so.6", out var libc)) return libc;
                if (NativeLibrary.TryLoad("libc", assembly, searchPath, out libc)) return libc;
            }
            return IntPtr.Zero;
        }
    }

}
