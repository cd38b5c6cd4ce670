/*
 * Header cell that paints its own background and restyles its title. The whole frame is filled
 * with BackgroundColor before the base drawing. The title is rebuilt from Title, FontSize and the
 * theme color, inset by TextMargin, with an optional icon drawn against the right side of that
 * inset area.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls.TableControls
{
    public class TableHeaderCell : NSTableHeaderCell
    {
        [UsedImplicitly]
        public float FontSize { get; set; } = 12;

        [UsedImplicitly]
        public float TextMargin { get; set; } = 7;

        [UsedImplicitly]
        public float IconMargin { get; set; } = 7;

        [UsedImplicitly]
        public TableHeaderCell(ObjCRuntime.NativeHandle handle) : base(handle)
        {
        }

        [UsedImplicitly]
        public TableHeaderCell()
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

            // With no BackgroundColor the fill uses whatever fill color the context already holds.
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

            var textRect = TitleRectForBounds(cellFrame);
            // Inset trims both sides, so a 100-wide rect at x 0 with margin 7 becomes 86 wide at x
            // 7.
            textRect = textRect.Inset(TextMargin, 0);

            AttributedStringValue = UIExtensions.FromString(Title ?? string.Empty, FontSize, TextColor);

            if (Icon != null)
            {
                // The icon's right edge lands IconMargin short of the text rect's right edge,
                // top-aligned with it; a max X of 93, width 16 and margin 7 give x 70.
                var imageRect = new CGRect(textRect.GetMaxX() - Icon.Size.Width - IconMargin,
                    textRect.Y, Icon.Size.Width, Icon.Size.Height);
                Icon.Draw(imageRect);
            }

            base.DrawInteriorWithFrame(textRect, inView);
        }
    }
}
