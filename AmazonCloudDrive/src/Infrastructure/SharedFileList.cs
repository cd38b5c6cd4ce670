/*
 * Calls LaunchServices shared-file-list functions and Core Foundation through P/Invoke to find and
 * remove entries in a shared list by path. The static constructor opens the LaunchServices library
 * and reads the list-type and position constants it exports by name. DoesItemExistForURL and
 * RemoveItemForURL both go through GetItemForURL, which snapshots the list and compares each
 * entry's resolved path. Ownership follows Core Foundation's rules: objects from Create or Copy
 * calls and from CFRetain must be released with CFRelease, and GetItemForURL hands its caller such
 * a retained item.
 */
namespace Amazon.CloudDrive.Infrastructure
{
    using System;
    using System.Threading.Tasks;
    using Foundation;
    using ObjCRuntime;

    public class SharedFileList
    {
        // AFAIK, this is undocumented, there is no public access to these functions
        // http://www.objc.io/issue-6/yosemite-sharing.html

        #region Private Consts

        private const string LaunchServicesLibrary = "/System/Library/Frameworks/CoreServices.framework/Frameworks/LaunchServices.framework/LaunchServices";
        private static nint LaunchServicesLibraryHandle;

        private const string SessionLoginItems = "kLSSharedFileListSessionLoginItems";
        private const string FavoriteItems = "kLSSharedFileListFavoriteItems";

        private const string ItemLast = "kLSSharedFileListItemLast";
        private const string ItemFirst = "kLSSharedFileListItemBeforeFirst";

        /// <summary>
        /// Resolution flags combined as 1 | 2 = 3, so resolving an entry's URL neither prompts the
        /// user nor mounts volumes.
        /// </summary>
        private const uint kLSSharedFileListNoUserInteraction = 1;
        private const uint kLSSharedFileListDoNotMountVolumes = 2;

        #endregion Private Consts

        /// <summary>
        /// Functions with Create or Copy in the name return owned references that the caller
        /// releases with CFRelease.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(LaunchServicesLibrary)]
        public static extern nint LSSharedFileListCreate(nint inAllocator, nint inListType, nint listOptions);

        [System.Runtime.InteropServices.DllImport(LaunchServicesLibrary)]
        public static extern nint LSSharedFileListCopySnapshot(nint inList, ref nint outSeed);

        [System.Runtime.InteropServices.DllImport(LaunchServicesLibrary)]
        public static extern nint LSSharedFileListItemCopyResolvedURL(nint inItem, uint inFlags, ref nint outUrl);

        [System.Runtime.InteropServices.DllImport(LaunchServicesLibrary)]
        public static extern nint LSSharedFileListInsertItemURL(nint inList, nint insertAfterThisItem, nint inDisplayName, nint inIconRef, nint inURL, nint inPropertiesToSet, nint inPropertiesToClear);

        [System.Runtime.InteropServices.DllImport(LaunchServicesLibrary)]
        public static extern int LSSharedFileListItemRemove(nint inList, nint inItem);

        [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        public static extern void CFRelease(nint cf);

        [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        private static extern nint CFRetain(nint cf);

        [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        public static extern nint CFArrayGetCount(nint inArr);

        /// <summary>
        /// Returns a reference owned by the array, valid only while the array lives; callers retain
        /// it to keep it longer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        public static extern nint CFArrayGetValueAtIndex(nint inArr, nint idx);

        static SharedFileList()
        {
            LaunchServicesLibraryHandle = Dlfcn.dlopen(LaunchServicesLibrary, 0);
            // Dlfcn.GetIntPtr reads the pointer stored at each exported symbol, so these fields
            // hold the constant values themselves, not the symbols' addresses.
            _lastItemPointer = Dlfcn.GetIntPtr(LaunchServicesLibraryHandle, ItemLast);
            _firstItemPointer = Dlfcn.GetIntPtr(LaunchServicesLibraryHandle, ItemFirst);
            _favoritesListPointer = Dlfcn.GetIntPtr(LaunchServicesLibraryHandle, FavoriteItems);
        }

        ~SharedFileList()
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(_lastItemPointer);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(_firstItemPointer);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(_favoritesListPointer);
        }

        private static nint _lastItemPointer;
        private static nint _firstItemPointer;
        private static nint _favoritesListPointer;

        public static nint SharedFileListIdentifier
        {
            get { return _favoritesListPointer; }
        }

        public static nint SharedFileListLastItemPointer
        {
            get { return _lastItemPointer; }
        }

        public static nint SharedFileListFirstItemPointer
        {
            get { return _firstItemPointer; }
        }

        public static bool DoesItemExistForURL(nint listRef, NSUrl url)
        {
            if (url == null) throw new ArgumentNullException(nameof(url), "[NullGuard] url is null.");

            var item = IntPtr.Zero;

            // Lookup failures are logged at information level and treated as absent.
            try
            {
                item = GetItemForURL(listRef, url);
            }
            catch (Exception e)
            {
                App.Logger.Information(e, e.Message);
            }

            var exists = item != IntPtr.Zero;

            // GetItemForURL returns a retained item, so a match is released here once the check is
            // done.
            if (exists)
            {
                CFRelease(item);
            }

            return exists;
        }

        public static bool RemoveItemForURL(nint listRef, NSUrl url)
        {
            if (url == null) throw new ArgumentNullException(nameof(url), "[NullGuard] url is null.");

            try
            {
                var item = GetItemForURL(listRef, url);

                if (item != IntPtr.Zero)
                {
                    // Removal runs on a pool thread; the task owns the item and releases it in its
                    // finally block, even when it finishes after the caller has given up.
                    var task = Task.Run(() =>
                    {
                        try
                        {
                            // A zero status means the remove call succeeded.
                            return LSSharedFileListItemRemove(listRef, item) == 0;
                        }
                        finally
                        {
                            CFRelease(item);
                        }
                    });

                    // Blocks the caller for about one second at most: if the delay wins, false is
                    // returned while the removal may still complete later.
                    var success = Task.WhenAny(
                        task,
                        Task.Delay(1000).ContinueWith(_ => false)
                    ).Result;

                    // success is whichever task finished first, so its Result is already available
                    // and does not block.
                    return success.Result;
                }
            }
            catch (Exception e)
            {
                // Any exception, including a fault from the removal task surfacing through Result,
                // is logged and yields false.
                App.Logger.Error(e, "Failed to remove {0} from Finder's sidebar", url.Path);
            }

            return false;
        }

        /// <summary>
        /// Returns a retained item pointer, which the caller releases, of the first entry whose
        /// resolved path equals the url's path, or zero when there is no match or an error.
        /// </summary>
        private static nint GetItemForURL(nint listRef, NSUrl url)
        {
            var list = IntPtr.Zero;

            try
            {
                var seedValue = IntPtr.Zero;

                // The snapshot is a copied array owned here and released in the outer finally on
                // every path, including the early return on a match.
                list = LSSharedFileListCopySnapshot(listRef, ref seedValue);

                // Entries are scanned in order and the first whose resolved path matches wins; the
                // count is re-read on each pass.
                for (nint i = 0; i < CFArrayGetCount(list); i++)
                {
                    var item = CFArrayGetValueAtIndex(list, i);

                    var url2 = IntPtr.Zero;

                    try
                    {
                        var outRef = IntPtr.Zero;

                        // The resolved URL is a copy, released in the inner finally even when this
                        // iteration returns a match.
                        url2 = LSSharedFileListItemCopyResolvedURL(item, kLSSharedFileListNoUserInteraction | kLSSharedFileListDoNotMountVolumes, ref outRef);

                        var matchingUrl = Runtime.GetNSObject<NSUrl>(url2);

                        if (matchingUrl != null)
                        {
                            // Paths are compared with ordinal, case-sensitive string equality, so
                            // paths differing only in letter case do not match.
                            if (url.Path.Equals(matchingUrl.Path))
                            {
                                // The item belongs to the snapshot, which is released in finally,
                                // so it is retained before returning to stay valid for the caller.
                                return CFRetain(item);
                            }
                        }
                    }
                    finally
                    {
                        if (url2 != IntPtr.Zero)
                        {
                            CFRelease(url2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, "Failed to verify existence of {0} in Finder's sidebar", url.Path);
            }
            finally
            {
                if (list != IntPtr.Zero)
                {
                    CFRelease(list);
                }
            }

            return IntPtr.Zero;
        }
    }
}
