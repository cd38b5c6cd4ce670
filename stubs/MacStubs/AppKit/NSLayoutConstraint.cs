// Stands in for Xamarin.Mac AppKit.NSLayoutConstraint, AppKit (macOS UI framework): stored on its view, never solved.
using System;
using Foundation;

namespace AppKit
{
    public class NSLayoutConstraint : NSObject
    {
        public NSLayoutConstraint() { }
        public static NSLayoutConstraint Create(NSObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation, NSObject view2, NSLayoutAttribute attribute2, nfloat multiplier, nfloat constant)
            => new NSLayoutConstraint { FirstItem = view1, FirstAttribute = attribute1, Relation = relation, SecondItem = view2, SecondAttribute = attribute2, Multiplier = multiplier, Constant = constant };
        public static NSLayoutConstraint Create(NSObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation, NSObject view2, NSLayoutAttribute attribute2, double multiplier, double constant)
            => Create(view1, attribute1, relation, view2, attribute2, (nfloat)multiplier, (nfloat)constant);
        public static NSLayoutConstraint Create(NSObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation, nfloat multiplier, nfloat constant)
            => Create(view1, attribute1, relation, null, NSLayoutAttribute.NoAttribute, multiplier, constant);
        public static NSLayoutConstraint Create(NSObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation)
            => Create(view1, attribute1, relation, null, NSLayoutAttribute.NoAttribute, 1, 0);
        public static NSLayoutConstraint[] FromVisualFormat(string format, NSLayoutFormatOptions formatOptions, NSDictionary metrics, NSDictionary views) => new NSLayoutConstraint[0];
        public static NSLayoutConstraint[] FromVisualFormat(string format, NSLayoutFormatOptions formatOptions, params object[] viewsAndMetrics) => new NSLayoutConstraint[0];
        public static void ActivateConstraints(params NSLayoutConstraint[] constraints) { foreach (var c in constraints) c.Active = true; }
        public static void DeactivateConstraints(params NSLayoutConstraint[] constraints) { foreach (var c in constraints) c.Active = false; }
        public NSObject FirstItem { get; private set; }
        public NSObject SecondItem { get; private set; }
        public NSLayoutAttribute FirstAttribute { get; private set; }
        public NSLayoutAttribute SecondAttribute { get; private set; }
        public NSLayoutRelation Relation { get; private set; }
        public nfloat Multiplier { get; private set; }
        public virtual nfloat Constant { get; set; }
        public virtual float Priority { get; set; } = 1000;
        public virtual string Identifier { get; set; }
        public virtual bool ShouldBeArchived { get; set; }
        internal NSView Owner { get; set; }
        /// <summary>An active constraint is held by the nearest common superview of its items (or the first item).</summary>
        public virtual bool Active
        {
            get => Owner != null;
            set
            {
                if (value == Active) return;
                if (!value) { Owner.RemoveConstraint(this); return; }
                var first = FirstItem as NSView ?? (FirstItem as NSLayoutGuide)?.OwningView;
                var second = SecondItem as NSView ?? (SecondItem as NSLayoutGuide)?.OwningView;
                var owner = first;
                if (second != null) for (var v = first; v != null; v = v.Superview) if (second.IsDescendantOf(v)) { owner = v; break; }
                (owner ?? second)?.AddConstraint(this);
            }
        }
        public override string ToString() => $"{FirstItem?.GetType().Name}.{FirstAttribute} {Relation} {SecondItem?.GetType().Name}.{SecondAttribute} * {Multiplier} + {Constant}";
    }
}
