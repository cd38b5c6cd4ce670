/*
 * Draws a fixed-height bar. Its background shows pending items, and a subview anchored on the left
 * shows completed items. The subview's width is tied to the bar's width by a multiplier
 * constraint, and UpdateProgress swaps that constraint to move the filled part.
 */
using AppKit;
using Foundation;

using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Controls
{
	public class TransferItemsProgressBarView : NSView
	{
		private NSView _transferItemsCompletedView;
		/// <summary>
		/// Kept so UpdateProgress can remove the current width constraint before it adds the
		/// replacement.
		/// </summary>
		private NSLayoutConstraint _transferItemsCompletedViewWidthConstraint;

		/// <summary>
		/// Initialize must run first, because the constraints refer to the subview it creates and
		/// adds.
		/// </summary>
		public TransferItemsProgressBarView() : base()
		{
			Initialize();
			CreateConstraints();
		}

		private void Initialize()
		{
			_transferItemsCompletedView = new NSView
			{
				TranslatesAutoresizingMaskIntoConstraints = false
			};
			_transferItemsCompletedView.SetBackgroundColor(UIExtensions.ProgressBarCompletedItemsColor);
			
			this.SetBackgroundColor(UIExtensions.ProgressBarPendingItemsColor);
			TranslatesAutoresizingMaskIntoConstraints = false;

			AddSubview(_transferItemsCompletedView);
		}

		private void CreateConstraints()
		{
			// Height is fixed at 8 points. The completed view's width starts at multiplier 0, so
			// the bar begins empty.
			AddConstraints(new NSLayoutConstraint[]
			{
				NSLayoutConstraint.Create(this, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 0, 8),
				NSLayoutConstraint.Create(_transferItemsCompletedView, NSLayoutAttribute.Left, NSLayoutRelation.Equal, this, NSLayoutAttribute.Left, 1, 0),
				NSLayoutConstraint.Create(_transferItemsCompletedView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
				NSLayoutConstraint.Create(_transferItemsCompletedView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, 0),
				_transferItemsCompletedViewWidthConstraint = NSLayoutConstraint.Create(_transferItemsCompletedView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, this, NSLayoutAttribute.Width, 0, 0)
			});
		}

		public void UpdateProgress(float progress)
		{
			// A constraint's multiplier can't change after creation, so the old one is swapped for
			// a new one. For example, progress 0.25 on a 200-point bar gives 50 points.
			RemoveConstraint(_transferItemsCompletedViewWidthConstraint);
			_transferItemsCompletedViewWidthConstraint = NSLayoutConstraint.Create(_transferItemsCompletedView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, this, NSLayoutAttribute.Width, progress, 0);
			AddConstraint(_transferItemsCompletedViewWidthConstraint);
		}
	}
}
