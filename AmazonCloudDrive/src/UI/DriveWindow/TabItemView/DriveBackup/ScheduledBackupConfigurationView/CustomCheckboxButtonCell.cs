/*
 * Draws a checkbox in place of the standard one: a 24-point rounded square. When the state is On,
 * the square is filled with the accent colour and a checkmark is stroked in the background colour.
 * In any other state, only its outline is drawn in the primary colour. Each instance reads the
 * theme colours once at construction, and CellSize reports the same 24×24 so layout matches the
 * drawing.
 */
using Amazon.CloudDrive.Helpers;
using AppKit;
using CoreGraphics;
using NullGuard;
using System;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.ScheduledBackupConfigurationView
{
    public class CustomCheckboxButtonCell : NSButtonCell
    {
        private readonly NSColor _borderColor = Theme.Colors.Primary.GetNSColor();
        private readonly NSColor _activeColor = Theme.Colors.Accent3.GetNSColor();
        private readonly NSColor _checkmarkColor = Theme.Colors.Background.GetNSColor();

        private readonly float _borderWidth = 1.0f;

        private static readonly float CheckboxSize = 24;
        private static readonly float CornerRadius = 6;

        /// <summary>
        /// Throws ArgumentNullException when no view is given, before anything is drawn.
        /// </summary>
        public override void DrawWithFrame(CGRect cellFrame, [AllowNull] NSView inView)
        {
            if (null == inView)
                throw new ArgumentNullException(nameof(inView));

            var context = NSGraphicsContext.CurrentContext.CGContext;
            // The matching RestoreState at the end keeps the fill, stroke and line settings
            // changed here from affecting later drawing in this context.
            context.SaveState();

            // Calculate the checkbox rect, vertically centered in the cell frame
            var checkboxRect = new CGRect(
                cellFrame.X + 0.5f,
                cellFrame.Y + (cellFrame.Height - CheckboxSize) / 2 + 0.5f,
                CheckboxSize - 1,
                CheckboxSize - 1
            );

            // Create rounded rectangle path
            var path = CGPath.FromRoundedRect(checkboxRect,
                (nfloat)CornerRadius,
                (nfloat)CornerRadius
            );

            // Every state other than On, including the mixed state, takes the outline-only branch.
            if (State == NSCellStateValue.On)
            {
                // Fill the checkbox with active color
                context.AddPath(path);
                context.SetFillColor(_activeColor.CGColor);
                context.FillPath();

                // Draw the checkmark
                var checkmarkSize = CheckboxSize * 0.5f;
                var centerX = checkboxRect.GetMidX();
                var centerY = checkboxRect.GetMidY();

                // Replaces the box path with a new path, since the box has already been filled.
                path = new CGPath();
                path.MoveToPoint(centerX - checkmarkSize / 2, centerY);
                path.AddLineToPoint(centerX - checkmarkSize / 6, centerY + checkmarkSize / 3);
                path.AddLineToPoint(centerX + checkmarkSize / 2, centerY - checkmarkSize / 3);

                context.SetStrokeColor(_checkmarkColor.CGColor);
                context.SetLineWidth(2.0f);
                context.SetLineCap(CGLineCap.Round);
                context.SetLineJoin(CGLineJoin.Round);
                context.AddPath(path);
                context.StrokePath();
            }
            else
            {
                // Draw just the border when unchecked
                context.AddPath(path);
                context.SetStrokeColor(_borderColor.CGColor);
                context.SetLineWidth(_borderWidth);
                context.StrokePath();
            }

            context.RestoreState();
        }

        /// <summary>
        /// Fixed regardless of title or control size, so the cell always asks for exactly the
        /// square it draws.
        /// </summary>
        public override CGSize CellSize
        {
            get => new CGSize(CheckboxSize, CheckboxSize);
        }
    }
}
