/*
 * Vertical split view with a 1-point divider that cannot be dragged, hidden or collapsed, and that
 * lays out its own panes on every resize. The private delegate's Resize gives the first subview 38
 * percent of the width minus the divider and the second subview the rest, both at full height. The
 * width helpers read the split view's current frame and DividerThickness, so the layout follows
 * whatever size the container gives. Only zero, one or two subviews are laid out.
 */
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using ObjCRuntime;
using System.Linq;
using System;

namespace Amazon.CloudDrive.UI.Controls
{
    public class PhotosSplitView : NSSplitView
    {
        /// <summary>
        /// Fraction of the total width given to the left pane, before the divider is subtracted.
        /// </summary>
        const float _dividerCoordinateFactor = 0.38f;

        public PhotosSplitView()
        {
            Initialize();
        }

        void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            IsVertical = true;
            // The delegate created here handles all pane sizing.
            Delegate = new SplitViewDelegate();
            this.SetBackgroundColor(UIExtensions.BackgroundColor);
        }

        public override NSSplitViewDividerStyle DividerStyle
        {
            get { return NSSplitViewDividerStyle.Thin; }
        }

        public override NSColor DividerColor
        {
            get { return UIExtensions.DividerColor; }
        }

        /// <summary>
        /// This value enters the pane width math; at 1, the left pane, the divider and the right
        /// pane add up exactly to the full width.
        /// </summary>
        public override nfloat DividerThickness
        {
            get { return 1f;  }
        }

        class SplitViewDelegate : NSSplitViewDelegate
        {
            public override bool ShouldAdjustSize(NSSplitView splitView, NSView view)
            {
                if (splitView == null)
                {
                    throw new ArgumentNullException(nameof(splitView));
                }

                if (view == null)
                {
                    throw new ArgumentNullException(nameof(view));
                }

                // Reports false for every subview.
                return false;
            }

            // collapsing is disabled
            public override bool CanCollapse(NSSplitView splitView, NSView subview)
            {
                if (splitView == null)
                {
                    throw new ArgumentNullException(nameof(splitView));
                }

                if (subview == null)
                {
                    throw new ArgumentNullException(nameof(subview));
                }

                return false;
            }

            // divider is never hidden
            public override bool ShouldHideDivider(NSSplitView splitView, nint dividerIndex)
            {
                if (splitView == null)
                {
                    throw new ArgumentNullException(nameof(splitView));
                }

                return false;
            }

            // divider cannot be dragged
            public override CGRect GetEffectiveRect(NSSplitView splitView, CGRect proposedEffectiveRect, CGRect drawnRect, nint dividerIndex)
            {
                if (splitView == null)
                {
                    throw new ArgumentNullException(nameof(splitView));
                }

                return CGRect.Empty;
            }

            public override void Resize(NSSplitView splitView, CGSize oldSize)
            {
                if (splitView == null)
                {
                    throw new ArgumentNullException(nameof(splitView));
                }

                // A null Subviews array counts as zero, so an empty split view returns without
                // touching any frame; three or more subviews fall to default and keep their frames
                // as they are.
                var count = splitView.Subviews?.Count() ?? 0;

                switch (count)
                {
                    case 0:
                        return;
                    case 1:
                        ResizeSplitViewLeftPane(splitView);
                        break;
                    case 2:
                        ResizeSplitViewLeftPane(splitView);
                        ResizeSplitViewRightPane(splitView);
                        break;
                    default:
                        break;
                }
            }

            private nfloat GetLeftPaneWidth(NSSplitView splitView)
            {
                // Example: a frame width of 1000 gives floor(0.38 × 1000 − 1) = 379. The floor
                // keeps the pane width on whole points.
                return NMath.Floor(PhotosSplitView._dividerCoordinateFactor * splitView.Frame.Size.Width - splitView.DividerThickness);
            }

            private nfloat GetRightPaneWidth(NSSplitView splitView)
            {
                // Takes what is left after the left pane and the divider: 1000 − 379 − 1 = 620.
                return splitView.Frame.Size.Width - GetLeftPaneWidth(splitView) - splitView.DividerThickness;
            }

            void ResizeSplitViewLeftPane(NSSplitView splitView)
            {
                // The frame is copied, changed and assigned back because CGRect is a value type;
                // the left pane keeps its origin.
                var leftPane = splitView.Subviews[0];
                var leftFrame = leftPane.Frame;

                leftFrame.Width = GetLeftPaneWidth(splitView);
                leftFrame.Height = splitView.Frame.Height;
                leftPane.Frame = leftFrame;
            }

            void ResizeSplitViewRightPane(NSSplitView splitView)
            {
                var rightPane = splitView.Subviews[1];
                var rightFrame = rightPane.Frame;
                rightFrame.Width = GetRightPaneWidth(splitView);
                // The right pane starts just after the divider: 379 + 1 = 380, so at width 1000
                // the left pane spans 0 to 379 and the right pane 380 to 1000.
                rightFrame.X = GetLeftPaneWidth(splitView) + splitView.DividerThickness;
                rightFrame.Height = splitView.Frame.Height;
                rightPane.Frame = rightFrame;
            }
        }
    }
}
