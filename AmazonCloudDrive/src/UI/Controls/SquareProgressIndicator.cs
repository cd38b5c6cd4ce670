/*
 * Draws a horizontal progress bar as two rounded rectangles of height BarHeight, centered
 * vertically in the view. A full-width track is drawn in BackgroundColor, then a fill in
 * ProgressColor whose width is DoubleValue's share of MaxValue. Setting either color marks the
 * whole bounds for redraw.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls
{
    [Register(nameof(SquareProgressIndicator))]
    public class SquareProgressIndicator : ClippedProgressIndicator
    {
        public double BarHeight { get; set; } = 8;

        private NSColor _progressColor = Theme.Colors.Accent3.GetNSColor();
        private NSColor _backgroundColor = Theme.Colors.Secondary4.GetNSColor();

        public SquareProgressIndicator()
        {
        }

        public SquareProgressIndicator(IntPtr handle) : base(handle)
        {
        }

        public NSColor ProgressColor
        {
            get => _progressColor;
            set
            {
                _progressColor = value;
                SetNeedsDisplayInRect(Bounds);
            }
        }

        public NSColor BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                _backgroundColor = value;
                SetNeedsDisplayInRect(Bounds);
            }
        }

        /// <summary>
        /// A width of -1 reports no intrinsic width, so Auto Layout is asked only for a height of
        /// BarHeight.
        /// </summary>
        public override CGSize IntrinsicContentSize
        {
            get => new CGSize(-1, BarHeight);
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            // This is the top edge of a bar centered vertically. For example, a bounds height of
            // 20 and a BarHeight of 8 give y = 6.
            double barTopY = ((double)Bounds.Height - BarHeight) / 2;

            BackgroundColor.Set();
            NSBezierPath.FromRoundedRect(new CGRect((double)Bounds.Left, barTopY, (double)Bounds.Width, BarHeight), 4, 4).Fill();

            // For example, a bounds width of 200, DoubleValue 25 and MaxValue 100 give a fill 50
            // wide. It is drawn over the track from the same left edge.
            double barWidth = (double)Bounds.Width * (DoubleValue / MaxValue);
            ProgressColor.Set();
            NSBezierPath.FromRoundedRect(new CGRect((double)Bounds.Left, barTopY, barWidth, BarHeight), 4, 4).Fill();
        }
    }
}
