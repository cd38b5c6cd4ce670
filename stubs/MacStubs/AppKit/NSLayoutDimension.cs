// Stands in for Xamarin.Mac AppKit.NSLayoutDimension, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public class NSLayoutDimension : NSLayoutAnchor<NSLayoutDimension>
    {
        internal NSLayoutDimension(NSView view, NSLayoutAttribute attribute) : base(view, attribute) { }
        public NSLayoutConstraint ConstraintEqualToConstant(nfloat constant) => NSLayoutConstraint.Create(View, Attribute, NSLayoutRelation.Equal, 1, constant);
        public NSLayoutConstraint ConstraintEqualTo(nfloat constant) => ConstraintEqualToConstant(constant);
        public NSLayoutConstraint ConstraintGreaterThanOrEqualTo(nfloat constant) => NSLayoutConstraint.Create(View, Attribute, NSLayoutRelation.GreaterThanOrEqual, 1, constant);
        public NSLayoutConstraint ConstraintLessThanOrEqualTo(nfloat constant) => NSLayoutConstraint.Create(View, Attribute, NSLayoutRelation.LessThanOrEqual, 1, constant);
        public NSLayoutConstraint ConstraintEqualTo(NSLayoutDimension anchor, nfloat multiplier, nfloat constant) => NSLayoutConstraint.Create(View, Attribute, NSLayoutRelation.Equal, anchor.View, anchor.Attribute, multiplier, constant);
    }
}
