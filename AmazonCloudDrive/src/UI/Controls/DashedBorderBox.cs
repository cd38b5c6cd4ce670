/*
 * An NSBox that draws its own rounded fill and optional dashed outline, using the box's
 * CornerRadius, BorderWidth and BorderColor together with its own BackgroundColor.
 */
using System;
using AppKit;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.Controls
{
    public class DashedBorderBox: NSBox
    {
        public DashedBorderBox(CGRect frameRect) : base(frameRect)
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            WantsLayer = true;
            BorderType = NSBorderType.LineBorder;
            TitlePosition = NSTitlePosition.NoTitle;
            Title = string.Empty;
            FillColor = NSColor.Clear;
            BoxType = NSBoxType.Custom;
        }

        public DashedBorderBox() : this(CGRect.Empty)
        {
        }

        public NSColor BackgroundColor { get; set; } = NSColor.Clear;
        /// <summary>
        /// Used as both the dash length and the gap; 0 or less gives a solid line.
        /// </summary>
        public float StrokeDash { get; set; }

        public override void DrawRect(CGRect dirtyRect)
        {
            BackgroundColor.SetFill();
            var path = NSBezierPath.FromRoundedRect(Bounds, CornerRadius, CornerRadius);
            path.Fill();

            // A BorderWidth of 0 draws no outline at all.
            if (BorderWidth > 0)
            {
                BorderColor.SetStroke();
                path.LineWidth = BorderWidth;
                if (StrokeDash > 0f)
                {
                    path.SetLineDash(new nfloat[] { StrokeDash, StrokeDash }, 0);
                }
                
                path.Stroke();
            }
        }
    }
}
