// Stands in for Xamarin.Mac AppKit.NSLayoutAnchor`1, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSLayoutAnchor<AnchorType> : NSObject where AnchorType : NSObject
    {
        internal NSLayoutAnchor(NSView view, NSLayoutAttribute attribute) { View = view; Attribute = attribute; }
        internal NSView View { get; }
        internal NSLayoutAttribute Attribute { get; }
        public NSLayoutConstraint ConstraintEqualToAnchor(NSLayoutAnchor<AnchorType> anchor) => ConstraintEqualToAnchor(anchor, 0);
        public NSLayoutConstraint ConstraintEqualToAnchor(NSLayoutAnchor<AnchorType> anchor, nfloat constant) => NSLayoutConstraint.Create(View, Attribute, NSLayoutRelation.Equal, anchor.View, anchor.Attribute, 1, constant);
        public NSLayoutConstraint ConstraintGreaterThanOrEqualToAnchor(NSLayoutAnchor<AnchorType> anchor, nfloat constant) => NSLayoutConstraint.Create(View, Attribute, NSLayoutRelation.GreaterThanOrEqual, anchor.View, anchor.Attribute, 1, constant);
        public NSLayoutConstraint ConstraintLessThanOrEqualToAnchor(NSLayoutAnchor<AnchorType> anchor, nfloat constant) => NSLayoutConstraint.Create(View, Attribute, NSLayoutRelation.LessThanOrEqual, anchor.View, anchor.Attribute, 1, constant);
        public NSLayoutConstraint ConstraintEqualTo(NSLayoutAnchor<AnchorType> anchor) => ConstraintEqualToAnchor(anchor, 0);
        public NSLayoutConstraint ConstraintEqualTo(NSLayoutAnchor<AnchorType> anchor, nfloat constant) => ConstraintEqualToAnchor(anchor, constant);
        public NSLayoutConstraint ConstraintGreaterThanOrEqualTo(NSLayoutAnchor<AnchorType> anchor) => ConstraintGreaterThanOrEqualToAnchor(anchor, 0);
        public NSLayoutConstraint ConstraintGreaterThanOrEqualTo(NSLayoutAnchor<AnchorType> anchor, nfloat constant) => ConstraintGreaterThanOrEqualToAnchor(anchor, constant);
        public NSLayoutConstraint ConstraintLessThanOrEqualTo(NSLayoutAnchor<AnchorType> anchor) => ConstraintLessThanOrEqualToAnchor(anchor, 0);
        public NSLayoutConstraint ConstraintLessThanOrEqualTo(NSLayoutAnchor<AnchorType> anchor, nfloat constant) => ConstraintLessThanOrEqualToAnchor(anchor, constant);
    }
}
