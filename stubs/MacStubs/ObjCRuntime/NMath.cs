// Stands in for Xamarin.Mac ObjCRuntime.NMath, ObjCRuntime (Xamarin.Mac Objective-C bridge).
using System;

namespace ObjCRuntime
{
    public static class NMath
    {
        public static nfloat Ceiling(nfloat value) => (nfloat)Math.Ceiling((double)value);
        public static nfloat Floor(nfloat value) => (nfloat)Math.Floor((double)value);
        public static nfloat Round(nfloat value) => (nfloat)Math.Round((double)value);
        public static nfloat Max(nfloat a, nfloat b) => a > b ? a : b;
        public static nfloat Min(nfloat a, nfloat b) => a < b ? a : b;
    }
}
