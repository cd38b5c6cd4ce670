namespace Amazon.CloudDrive.Infrastructure.Native
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;

    using Foundation;
    using ObjCRuntime;
    using JetBrains.Annotations;

    public static class NativeLibraryLoader
    {
        #region data

        /// <summary>
        /// Serializes the find-and-load sequence, so dlopen and the dlerror read that follows stay
        /// paired on one thread.
        /// </summary>
        private static readonly object _lock = new object();

        #endregion data

        #region methods

        /// <summary>
        /// Finds, then attempts to load the specified library, if it exists. 
        /// </summary>
        /// <param name="libName">Lib name.</param>
        /// <param name="throwWhenNotExists">If set to <c>true</c> throw when not exists.</param>
        public static bool TryLoad(string libName, bool throwWhenNotExists = false)
        {
            if (libName == null) throw new ArgumentNullException("libName");

            bool exists = false, loaded = false;
            Exception exc = null;
            lock(_lock)
            {
                string path;
                exists = TryFind(libName, out path);
                if (exists)
                {
                    // Flags value 0 is passed straight to dlopen.
                    var ptr = Dlfcn.dlopen(path, 0);
                    // dlerror is read right after dlopen so the error text belongs to this call.
                    var error = Dlfcn.dlerror();

                    if (ptr == IntPtr.Zero && error != null)
                    {
                        exc = new Exception(error);
                    }

                    // A found file with a zero handle counts as not loaded, even when dlerror gave
                    // no text.
                    loaded = ptr != IntPtr.Zero;
                }

                if (!exists || !loaded)
                {
                    string message = String.Format("unable to load '{0}' from '{1}' which {2}", libName, path, exists ? "exists" : "does not exit");

                    if (throwWhenNotExists)
                    {
                        // A found file that fails to load gets the subclass. A missing file gets
                        // the base type with any dlerror text as its inner exception.
                        throw exists && !loaded ? 
                            new DllFoundButNotLoadedException(message) : 
                            new DllNotFoundException(message, exc);
                    }
                    else
                    {
                        App.Logger.Fatal(exc, message);
                    }
                }
                return exists && loaded;
            }
        }

        /// <summary>
        /// Try find the specified library in the MonoBundle folder of the app bundle.
        /// </summary>
        /// <param name="libName">The library to find.</param>
        /// <param name="libPath">The path that the library was found at.</param>
        private static bool TryFind(string libName, [CanBeNull] out string libPath)
        {
            // Normalizes the name to lib*.dylib. For example, "foo" becomes "libfoo.dylib", and
            // "libfoo.dylib" is left unchanged.
            if (!libName.EndsWith(".dylib"))
            {
                libName = libName + ".dylib";
            }
            if (!libName.StartsWith("lib"))
            {
                libName = "lib" + libName;
            }

            // The first existing candidate wins, so the order of the search paths sets the
            // priority. With no match the path is null.
            libPath = GetSearchPaths()            // for all the paths to search for native dlls
                .Select(d => Path.Combine(d, libName))      // combine the directory with the file name
                .FirstOrDefault(File.Exists);               // return the first one that exists
            return libPath != null;
        }

        private static IEnumerable<string> GetSearchPaths()
        {
            // The only search directory is Contents/MonoBundle inside the main app bundle.
            var bundlePath = NSBundle.MainBundle.BundlePath;
            var contentsDir = Path.Combine(bundlePath, "Contents");
            var monoBundle = Path.Combine(contentsDir, "MonoBundle");

            yield return monoBundle;
        }

        public static string GetArchitecture(bool useNative = false)
        {
            var processArch = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture;
            // Arm and Arm64 both map to "arm". Any architecture not listed falls back to "x86".
            switch (processArch)
            {
                case System.Runtime.InteropServices.Architecture.X64:
                    return "x64";
                case System.Runtime.InteropServices.Architecture.Arm:
                case System.Runtime.InteropServices.Architecture.Arm64:
                    return "arm";
                default:
                    return "x86";
            }
        }

        #endregion methods
    }
}
