// Stands in for Xamarin.Mac CoreAnimation.CATransform3D, CoreAnimation (macOS layers).
using System;

namespace CoreAnimation
{
    public struct CATransform3D
    {
        public static readonly CATransform3D Identity = new CATransform3D { m11 = 1, m22 = 1, m33 = 1, m44 = 1 };
        public nfloat m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, m41, m42, m43, m44;
        public static CATransform3D MakeScale(nfloat sx, nfloat sy, nfloat sz) => new CATransform3D { m11 = sx, m22 = sy, m33 = sz, m44 = 1 };
        public static CATransform3D MakeTranslation(nfloat tx, nfloat ty, nfloat tz) { var t = Identity; t.m41 = tx; t.m42 = ty; t.m43 = tz; return t; }
        public static CATransform3D MakeRotation(nfloat angle, nfloat x, nfloat y, nfloat z) => Identity;
    }
}
