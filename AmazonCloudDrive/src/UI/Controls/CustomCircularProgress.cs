/*
 * A circular progress ring drawn with two shape layers that share one circle path. The background
 * layer strokes the full ring in the pending color, and the progress layer strokes the part from
 * the start up to the current progress. Layout rebuilds the path from the current bounds, and
 * UpdateProgress animates how far the progress stroke reaches.
 */
namespace Amazon.CloudDrive.UI.Controls
{
    using System;

    using AppKit;

    using CoreAnimation;

    using CoreGraphics;

    using Helpers;
    using Amazon.CloudDrive.Helpers;

    public class CustomCircularProgress : NSView
    {
        private readonly CAShapeLayer _backgroundLayer;
        private readonly CAShapeLayer _progressLayer;

        public CustomCircularProgress()
        {
            WantsLayer = true;
            AccessibilityElement = true;

            // This layer strokes the whole path, from 0 to 1, as the track of the ring.
            _backgroundLayer = new CAShapeLayer
            {
                StrokeColor = UIExtensions.ProgressBarPendingItemsColor.CGColor,
                FillColor = NSColor.Clear.CGColor,
                LineWidth = 4.5f,
                StrokeStart = 0f,
                StrokeEnd = 1f
            };

            // This layer starts empty (StrokeEnd 0) until UpdateProgress sets a value. The butt
            // caps stop the arc exactly at the progress point.
            _progressLayer = new CAShapeLayer
            {
                StrokeColor = UIExtensions.GetNSColor(Theme.Colors.Accent2).CGColor,
                FillColor = NSColor.Clear.CGColor,
                LineWidth = 4.5f,
                StrokeStart = 0f,
                StrokeEnd = 0f,
                LineCap = CAShapeLayer.CapButt
            };

            Layer.AddSublayer(_backgroundLayer);
            Layer.AddSublayer(_progressLayer);
        }
       
        public override void Layout()
        {
            base.Layout();

            // The radius is half the smaller side, less half the line width, so the stroke stays
            // inside the bounds. For example, 40x30 gives a radius of 15 and an adjusted radius of
            // 12.75.
            var radius = Math.Min((double)Bounds.Width, (double) Bounds.Height) / 2;
            var adjustedRadius = radius - ((double)_progressLayer.LineWidth / 2);

            var center = new CGPoint(Bounds.GetMidX(), Bounds.GetMidY());

            var circularPath = new CGPath();
            // The start angle of 2.5π and the end angle of π/2 are the same point, so the arc is
            // one full turn starting at π/2. Stroke fractions therefore map onto the whole ring.
            circularPath.AddArc(center.X, center.Y, (nfloat)adjustedRadius, (nfloat)(2.5 * Math.PI), (nfloat)(Math.PI / 2.0), true);

            _backgroundLayer.Path = circularPath;
            _progressLayer.Path = circularPath;

            _backgroundLayer.LineWidth = 4.5f;
            _progressLayer.LineWidth = 4.5f;
        }

        public void UpdateProgress(nfloat progressValue)
        {
            // The value is clamped to the range 0 to 1: 1.4 becomes 1, -0.2 becomes 0, and 0.5
            // fills half the ring.
            progressValue = (nfloat)Math.Max(0, Math.Min(1, progressValue));
            
            // Inside this transaction, the change to StrokeEnd animates over 0.3 seconds.
            CATransaction.Begin();
            CATransaction.AnimationDuration = 0.3;
            _progressLayer.StrokeEnd = progressValue;
            CATransaction.Commit();
        }

        /// <summary>
        /// This property can only be set. It recolors the progress arc and leaves the background
        /// track unchanged.
        /// </summary>
        public CGColor ProgressColor { set { _progressLayer.StrokeColor = value; } }
    }
}
