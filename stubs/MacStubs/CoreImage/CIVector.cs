// Stands in for Xamarin.Mac CoreImage.CIVector, CoreImage (macOS image filters).
using System;
using Foundation;

namespace CoreImage
{
    public class CIVector : NSObject
    {
        public CIVector(nfloat x, nfloat y, nfloat z, nfloat w) { Values = new[] { x, y, z, w }; }
        public CIVector(nfloat[] values) { Values = values; }
        public static CIVector Create(nfloat x, nfloat y, nfloat z, nfloat w) => new CIVector(x, y, z, w);
        internal nfloat[] Values { get; }
    }
}
