// Stands in for Xamarin.Mac CoreGraphics.CGAffineTransform, CoreGraphics (macOS 2D graphics).
using System;

namespace CoreGraphics
{
    public struct CGAffineTransform
    {
        public nfloat A, B, C, D, Tx, Ty;
        public CGAffineTransform(nfloat a, nfloat b, nfloat c, nfloat d, nfloat tx, nfloat ty) { A = a; B = b; C = c; D = d; Tx = tx; Ty = ty; }
        public static CGAffineTransform MakeIdentity() => new CGAffineTransform(1, 0, 0, 1, 0, 0);
        public static CGAffineTransform MakeScale(nfloat sx, nfloat sy) => new CGAffineTransform(sx, 0, 0, sy, 0, 0);
        public static CGAffineTransform MakeTranslation(nfloat tx, nfloat ty) => new CGAffineTransform(1, 0, 0, 1, tx, ty);
        public static CGAffineTransform MakeRotation(nfloat angle) => new CGAffineTransform((nfloat)Math.Cos(angle), (nfloat)Math.Sin(angle), -(nfloat)Math.Sin(angle), (nfloat)Math.Cos(angle), 0, 0);
    }
}
