/*
 * Deduplicates media library items and finds their files by the path of the original file behind
 * each item. The comparer treats two MLMediaObject values as equal when their OriginalPathUrl
 * paths match. It hashes that same path, so HashSet lookups agree with Equals. The extension
 * methods split an item's two URLs: OriginalPathUrl falls back to Url when there is no distinct
 * original, and EditedPathUrl returns Url only when a distinct original exists.
 */
using System;
using System.Collections.Generic;
using Foundation;
using MediaLibrary;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public class MLMediaObjectOriginalPathComparer : IEqualityComparer<MLMediaObject>
    {
        public bool Equals(MLMediaObject x, MLMediaObject y)
        {
            // Null arguments throw instead of comparing as equal, so a set built with this
            // comparer throws if the source holds a null element.
            if (x == null)
            {
                throw new ArgumentNullException(nameof(x));
            }

            if (y == null)
            {
                throw new ArgumentNullException(nameof(y));
            }

            return x.OriginalPathUrl().Path == y.OriginalPathUrl().Path;
        }

        public int GetHashCode(MLMediaObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj)); ;
            }

            // This hashes the same path that Equals compares, so equal objects always get equal
            // hashes.
            return obj.OriginalPathUrl().Path.GetHashCode();
        }
    }

    public static class MLMediaObjectExtensions
    {
#pragma warning disable CA1416 // Validate platform compatibility
        public static NSUrl OriginalPathUrl(this MLMediaObject mLMediaObject)
        {
            if (mLMediaObject == null)
            {
                throw new ArgumentNullException(nameof(mLMediaObject));
            }

            // An OriginalUrl equal to Url means the item has only one file, so both this case and
            // a missing original resolve to Url.
            if (mLMediaObject.OriginalUrl == null || mLMediaObject.OriginalUrl == mLMediaObject.Url)
            {
                return mLMediaObject.Url;
            }

            return mLMediaObject.OriginalUrl;
        }

        [JetBrains.Annotations.CanBeNull]
        public static NSUrl EditedPathUrl(this MLMediaObject mLMediaObject)
        {
            if (mLMediaObject == null)
            {
                throw new ArgumentNullException(nameof(mLMediaObject));
            }

            // Photos Live Photo movie ignore
            if (mLMediaObject.Attributes.TryGetValue(new NSString("RDMediaSpecialType"), out var _))
            {
                return null;
            }

            // This is the opposite of the test in OriginalPathUrl, so Url is reported as an edit
            // only when OriginalPathUrl did not already return it.
            if (mLMediaObject.OriginalUrl != null && mLMediaObject.OriginalUrl != mLMediaObject.Url)
            {
                return mLMediaObject.Url;
            }

            return null;
        }
#pragma warning restore CA1416 // Validate platform compatibility
    }
}
