/*
 * Header cell variant that fills its background, then draws the title shifted right by TextMargin
 * and an optional icon. The icon sits either just after the measured title, when AdjustIconLeft is
 * true, or against the cell's right edge. It is drawn as an IconSize square centered vertically,
 * whatever the image's own size.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls.TableControls
{
    public class TableHeaderCellCustom : NSTableHeaderCell
    {
        [UsedImplicitly]
        public float TextMargin { get; set; } = 8;

        [UsedImplicitly]
        public float IconMargin { get; set; } = 8;

        [UsedImplicitly]
        public NSFont Font { get; set; } = UIExtensions.GetEmberFontOrDefault(size: 12);

        [UsedImplicitly]
        public float TextVerticalOffset { get; set; } = 2f;

        [UsedImplicitly]
        public bool AdjustIconLeft { get; set; } = true;

        [UsedImplicitly]
        public float IconSize { get; set; } = 16f;

        [UsedImplicitly]
        public TableHeaderCellCustom(IntPtr handle) : base(handle)
        {
        }

        [UsedImplicitly]
        public TableHeaderCellCustom()
        {
        }

        [UsedImplicitly]
        [CanBeNull]
        public NSImage Icon { get; set; }

        public override NSColor TextColor => Theme.Colors.Secondary1.GetNSColor();

        public override void DrawWithFrame(CGRect cellFrame, NSView inView)
        {
            if (inView == null)
            { 
                throw new ArgumentNullException(nameof(inView));
            }

            BackgroundColor?.SetFill();
            NSBezierPath.FromRect(cellFrame).Fill();
            base.DrawWithFrame(cellFrame, inView);
        }

        public override void DrawInteriorWithFrame(CGRect cellFrame, NSView inView)
        {
            if (inView == null)
            { 
                throw new ArgumentNullException(nameof(inView));
            }

            // Only X moves; width and height keep the frame's values.
            var textRect = cellFrame;
            textRect.X += this.TextMargin;

            // These attributes only feed the width measurement below; the title itself is drawn by
            // the base call.
            var attributes = new NSStringAttributes()
            {
                Font = Font, 
                ForegroundColor = TextColor,
                BaselineOffset = 2
            };

            var titleStringSize = new NSString(this.Title)
                                      .StringSize(attributes);

            if (Icon != null)
            {
                // Left mode measures the title with the same attributes, so the icon sits
                // IconMargin after the text. Right mode adds cellFrame.X to Width, so it is
                // relative to the view's origin.
                var xCoordinate = AdjustIconLeft 
                                      ? cellFrame.X + TextMargin + titleStringSize.Width + IconMargin
                                      : cellFrame.X + cellFrame.Width - IconSize - IconMargin;
                var yCoordinate = cellFrame.Y + (cellFrame.Height - IconSize) / 2f;
                // With frame X 0, height 24, width 120 and a title 40 wide, left mode puts the
                // icon at x 56 and right mode at x 96, and both put it at y 4.
                var iconRectangle = new CGRect(xCoordinate, yCoordinate, IconSize, IconSize);
                // Scales the whole image into the square at full opacity. Copy replaces the
                // destination pixels, alpha included, instead of blending, and flipped coordinates
                // are respected.
                Icon.Draw(iconRectangle, new CGRect(0, 0, Icon.Size.Width, Icon.Size.Height), NSCompositingOperation.Copy, 1f,
                          true, new NSDictionary());
            }

            // The base call draws the title in the margin-shifted rect.
            base.DrawInteriorWithFrame(textRect, inView);
        }
    }
}
