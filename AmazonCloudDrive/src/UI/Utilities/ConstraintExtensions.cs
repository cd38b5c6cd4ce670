/*
 * Builds AppKit layout constraints in a fluent style. The view extensions create constraints,
 * either a fixed size or an equality between two views' attributes, and the constraint extensions
 * then adjust them. Most two-view helpers go through SameRelation, which always uses multiplier 1
 * and constant 0, so Plus is how an offset is added. Plus and WithPriority change the given
 * constraint and return it. Times, WithMultiplier, OrLessThan and OrGreaterThan build a new
 * constraint from its fields, so callers must keep the returned object.
 */
using System;
using AppKit;

namespace Amazon.CloudDrive.UI.Utilities
{
	public static class ConstraintExtensions
	{
		/// <summary>
		/// Creates a constraint with no second item, so the view's width equals the given constant.
		/// </summary>
		public static NSLayoutConstraint WithWidth(this NSView view, nfloat width)
		{
			return NSLayoutConstraint.Create(view, NSLayoutAttribute.Width, NSLayoutRelation.Equal, 1, width);
		}

		public static NSLayoutConstraint WithHeight(this NSView view, nfloat height)
		{
			return NSLayoutConstraint.Create(view, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, height);
		}

		public static NSLayoutConstraint SameTopAs(this NSView view, NSView otherView)
		{
			return SameRelation(view, otherView, NSLayoutAttribute.Top);
		}

		public static NSLayoutConstraint SameBottomAs(this NSView view, NSView otherView)
		{
			return SameRelation(view, otherView, NSLayoutAttribute.Bottom);
		}

		public static NSLayoutConstraint SameLeftAs(this NSView view, NSView otherView)
		{
			return SameRelation(view, otherView, NSLayoutAttribute.Left);
		}

		public static NSLayoutConstraint SameRightAs(this NSView view, NSView otherView)
		{
			return SameRelation(view, otherView, NSLayoutAttribute.Right);
		}

		public static NSLayoutConstraint SameLeadingAs(this NSView view, NSView otherView)
		{
			return SameRelation(view, otherView, NSLayoutAttribute.Leading);
		}

		public static NSLayoutConstraint SameTrailingAs(this NSView view, NSView otherView)
		{
			return SameRelation(view, otherView, NSLayoutAttribute.Trailing);
		}

		/// <summary>
		/// Insets view by constant on every side. Bottom and right take the negated constant so
		/// those edges move inward: constant 8 puts view's top 8 below otherView's top and its
		/// bottom 8 above otherView's bottom.
		/// </summary>
		public static NSLayoutConstraint[] FillingView(this NSView view, NSView otherView, float constant = 0)
		{
			return new[]
			{
				view.SameTopAs(otherView).Plus(constant),
				view.SameBottomAs(otherView).Plus(-constant),
				view.SameLeftAs(otherView).Plus(constant),
				view.SameRightAs(otherView).Plus(-constant)
			};
		}

		public static NSLayoutConstraint CenteredVertically(this NSView view, NSView otherView)
		{
			return SameRelation(view, otherView, NSLayoutAttribute.CenterY);
		}

		public static NSLayoutConstraint CenteredHorizontally(this NSView view, NSView otherView)
		{
			return SameRelation(view, otherView, NSLayoutAttribute.CenterX);
		}

		public static NSLayoutConstraint[] CenteredOn(this NSView view, NSView otherView)
		{
			return new[]
			{
				view.CenteredVertically(otherView),
				view.CenteredHorizontally(otherView)
			};
		}

		public static NSLayoutConstraint SameWidthAs(this NSView view, NSView otherView)
		{
			return SameRelation(view, otherView, NSLayoutAttribute.Width);
		}

		public static NSLayoutConstraint SameHeightAs(this NSView view, NSView otherView)
		{
			return SameRelation(view, otherView, NSLayoutAttribute.Height);
		}

		/// <summary>
		/// Puts view's right edge on otherView's left edge, with no gap until Plus adds one.
		/// </summary>
		public static NSLayoutConstraint ToTheLeftOf(this NSView view, NSView otherView)
		{
			return SameRelation(view, otherView, NSLayoutAttribute.Right, NSLayoutAttribute.Left);
		}

		public static NSLayoutConstraint ToTheRightOf(this NSView view, NSView otherView)
		{
			return SameRelation(view, otherView, NSLayoutAttribute.Left, NSLayoutAttribute.Right);
		}

		public static NSLayoutConstraint Above(this NSView view, NSView otherView)
		{
			return SameRelation(view, otherView, NSLayoutAttribute.Bottom, NSLayoutAttribute.Top);
		}

		public static NSLayoutConstraint Below(this NSView view, NSView otherView)
		{
			return SameRelation(view, otherView, NSLayoutAttribute.Top, NSLayoutAttribute.Bottom);
		}

		/// <summary>
		/// Zero returns the constraint untouched. Otherwise the offset is added to the existing
		/// constant rather than replacing it, so Plus(4) twice gives 8.
		/// </summary>
		public static NSLayoutConstraint Plus(this NSLayoutConstraint constraint, nfloat constant)
		{
			if (constant == 0)
			{
				return constraint;
			}
			constraint.Constant += constant;
			return constraint;
		}

		/// <summary>
		/// Multiplies the current multiplier, so 0.5 followed by Times(2) gives 1. A new constraint
		/// is created because a constraint's multiplier can't change after creation. The original
		/// is left as it was, and a priority set on it is not copied.
		/// </summary>
		public static NSLayoutConstraint Times(this NSLayoutConstraint constraint, nfloat multiplier)
		{
			return NSLayoutConstraint.Create(constraint.FirstItem, constraint.FirstAttribute, constraint.Relation,
				constraint.SecondItem, constraint.SecondAttribute, constraint.Multiplier * multiplier, constraint.Constant);
		}

		/// <summary>
		/// Replaces the multiplier outright instead of scaling it, again on a new constraint.
		/// </summary>
		public static NSLayoutConstraint WithMultiplier(this NSLayoutConstraint constraint, nfloat multiplier)
		{
			return NSLayoutConstraint.Create(constraint.FirstItem, constraint.FirstAttribute, constraint.Relation,
				constraint.SecondItem, constraint.SecondAttribute, multiplier, constraint.Constant);
		}

		public static NSLayoutConstraint WithPriority(this NSLayoutConstraint constraint, NSLayoutPriority priority)
		{
			return constraint.WithPriority((float)priority);
		}

		/// <summary>
		/// Accepts only 1 through 1000 inclusive, so 0 or 1001 throws before anything changes. A
		/// valid value is set in place.
		/// </summary>
		public static NSLayoutConstraint WithPriority(this NSLayoutConstraint constraint, float priority)
		{
			if (priority < 1 || priority > 1000)
			{
				throw new ArgumentOutOfRangeException(nameof(priority), priority, "Priority must be between 1 and 1,000 inclusive.");
			}
			constraint.Priority = priority;
			return constraint;
		}

		/// <summary>
		/// Copies every field except the relation, turning the constraint into a less-than-or-equal
		/// one. Priority is not carried over.
		/// </summary>
		public static NSLayoutConstraint OrLessThan(this NSLayoutConstraint constraint)
		{
			return NSLayoutConstraint.Create(constraint.FirstItem, constraint.FirstAttribute, NSLayoutRelation.LessThanOrEqual,
				constraint.SecondItem, constraint.SecondAttribute, constraint.Multiplier, constraint.Constant);
		}

		public static NSLayoutConstraint OrGreaterThan(this NSLayoutConstraint constraint)
		{
			return NSLayoutConstraint.Create(constraint.FirstItem, constraint.FirstAttribute, NSLayoutRelation.GreaterThanOrEqual,
				constraint.SecondItem, constraint.SecondAttribute, constraint.Multiplier, constraint.Constant);
		}

		/// <summary>
		/// When attribute2 is omitted, the same attribute is used on both views, such as Top to
		/// Top.
		/// </summary>
		private static NSLayoutConstraint SameRelation(NSView view1, NSView view2, NSLayoutAttribute attribute1, NSLayoutAttribute? attribute2 = null)
		{
			attribute2 = attribute2 ?? attribute1;
			return NSLayoutConstraint.Create(view1, attribute1, NSLayoutRelation.Equal, view2, attribute2.Value, 1, 0);
		}
	}
}
