/*
 * Draws a radio button as custom circles with a text label instead of the standard AppKit radio
 * look. Every constructor runs Initialize, which keeps radio behaviour and swaps in a private cell
 * that does all the sizing and drawing. The cell takes its colours and border width from the
 * owning CustomRadioButton through ControlView. So it draws only when hosted by this class. Layout
 * is fixed: 4 points of padding, a 24-point circle slot, an 8-point gap, then the title.
 */
using System;
using AppKit;
using Amazon.CloudDrive.Helpers;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.Controls.Buttons
{
    public class CustomRadioButton : NSButton
    {
        /// <summary>
        /// The three colours come from the app theme: the border colour is used for the unchecked
        /// outline and the title text, the active colour for the filled circle, and the inner
        /// colour for the dot in the middle of a checked button.
        /// </summary>
        private readonly NSColor _borderColor = Theme.Colors.Primary.GetNSColor(255);
        private readonly NSColor _innerCircleColor = Theme.Colors.Background.GetNSColor(255);
        private readonly NSColor _activeColor = Theme.Colors.Accent3.GetNSColor(255);
        private readonly float _borderWidth = 1;
        /// <summary>
        /// RadioSize is the width reserved for the circle; an outer radius of 11 gives a 22-point
        /// circle inside that 24-point slot.
        /// </summary>
        private static readonly float RadioSize = 24;
        private static readonly float OuterCircleRadius = 11;
        private static readonly float InnerCircleRadius = 4;

        public CustomRadioButton() : base()
        {
            Initialize();
        }

        public CustomRadioButton(Foundation.NSCoder coder) : base(coder)
        {
            if (coder == null)
            {
                throw new ArgumentNullException(nameof(coder));
            }
            _borderColor = Theme.Colors.Primary.GetNSColor(255);
            _innerCircleColor = Theme.Colors.Background.GetNSColor(255);
            _activeColor = Theme.Colors.Accent3.GetNSColor(255);
            _borderWidth = 1;
            Initialize();
        }

        public CustomRadioButton(CGRect frame) : base(frame)
        {
            Initialize();
        }

        /// <summary>
        /// Setting the button type to Radio first keeps the normal radio state handling and
        /// grouping. The new cell then takes over drawing, and the control's Font is copied into it
        /// so CellSize measures the title with that font.
        /// </summary>
        private void Initialize()
        {
            SetButtonType(NSButtonType.Radio);
            BezelStyle = NSBezelStyle.Rounded;
            Font = UIExtensions.GetEmberFontOrDefault(14, UIExtensions.FontWeight.Regular);
            Cell = new CustomRadioButtonCell { Font = Font };
        }

        private class CustomRadioButtonCell : NSButtonCell
        {
            private const float HorizontalPadding = 4;

            /// <summary>
            /// Layout asks for this size. With no title it is 32 x 24, the circle slot plus an
            /// 8-point gap. With a title 60 wide and 17 tall it is 24 + 8 + 60 + 8 = 100 wide and
            /// max(24, 17) = 24 tall.
            /// </summary>
            public override CGSize CellSize
            {
                get
                {
                    var title = Title;
                    if (string.IsNullOrEmpty(title))
                    {
                        return new CGSize(RadioSize + 8, RadioSize);
                    }

                    var attributes = new NSStringAttributes
                    {
                        Font = Font,
                    };
                    var textSize = new Foundation.NSString(Title)
                        .GetBoundingRect(new CGSize(float.MaxValue, float.MaxValue),
                            Foundation.NSStringDrawingOptions.UsesLineFragmentOrigin,
                            attributes,
                            null)
                        .Size;

                    return new CGSize(RadioSize + 8 + textSize.Width + 8, Math.Max(RadioSize, textSize.Height));
                }
            }

            public override void DrawWithFrame(CGRect cellFrame, NSView inView)
            {
                if (inView == null)
                {
                    throw new ArgumentNullException(nameof(inView));
                }
                var context = NSGraphicsContext.CurrentContext.CGContext;
                // The colours and border width live on CustomRadioButton, so if the cell is hosted
                // by any other control nothing is drawn.
                var radioButton = ControlView as CustomRadioButton;
                if (radioButton == null)
                {
                    return;
                }

                // Saving state keeps the line width and fill or stroke colours set for the circles
                // from leaking into later drawing; it is restored before the title is drawn.
                context.SaveState();
                var centerY = cellFrame.Y + cellFrame.Height / 2;
                // The circle centre sits at leftEdge + 11, so with cellFrame.X = 0 the circle
                // spans x = 4 to x = 26, vertically centred in the frame.
                var leftEdge = cellFrame.X + HorizontalPadding;
                context.SetLineWidth(radioButton._borderWidth);

                // Checked draws a solid active-colour disc, then a radius-4 inner-colour disc on
                // top, giving a ring with a dot. Unchecked only strokes a 1-point border-colour
                // outline.
                if (State == NSCellStateValue.On)
                {
                    context.SetFillColor(radioButton._activeColor.CGColor);
                    context.AddArc(leftEdge + OuterCircleRadius, centerY, OuterCircleRadius, 0, 2 * (float)Math.PI, true);
                    context.FillPath();

                    context.SetFillColor(radioButton._innerCircleColor.CGColor);
                    context.AddArc(leftEdge + OuterCircleRadius, centerY, InnerCircleRadius, 0, 2 * (float)Math.PI, true);
                    context.FillPath();
                }
                else
                {
                    context.SetStrokeColor(radioButton._borderColor.CGColor);
                    context.AddArc(leftEdge + OuterCircleRadius, centerY, OuterCircleRadius, 0, 2 * (float)Math.PI, true);
                    context.StrokePath();
                }

                context.RestoreState();

                if (!string.IsNullOrEmpty(Title))
                {
                    // The title is drawn with a fixed size-14 regular font, not the cell's Font,
                    // and is cut off with an ellipsis at its end when too long.
                    var attributes = new NSStringAttributes
                    {
                        ForegroundColor = radioButton._borderColor,
                        Font = UIExtensions.GetEmberFontOrDefault(14, UIExtensions.FontWeight.Regular),
                        ParagraphStyle = new NSMutableParagraphStyle()
                        {
                            LineBreakMode = NSLineBreakMode.TruncatingTail,
                            Alignment = NSTextAlignment.Left
                        }
                    };

                    // The title starts at leftEdge + 32 and is cellFrame.Width - 40 wide. Its
                    // height is measured within that width, and the rect is moved up by half that
                    // height so the text is centred on the circle's centre line.
                    var titleRect = new CGRect(leftEdge + RadioSize + 8, centerY - new Foundation.NSString(Title)
                        .GetBoundingRect(new CGSize(cellFrame.Width - RadioSize - 8 - 8, float.MaxValue),
                            Foundation.NSStringDrawingOptions.UsesLineFragmentOrigin,
                            attributes, null)
                        .Size.Height / 2, cellFrame.Width - RadioSize - 8 - 8,
                        new Foundation.NSString(Title).GetBoundingRect(new CGSize(cellFrame.Width - RadioSize - 8 - 8,
                            float.MaxValue), Foundation.NSStringDrawingOptions.UsesLineFragmentOrigin, attributes, null).Size.Height);
                    new Foundation.NSString(Title).DrawInRect(titleRect, attributes);
                }
            }
        }
    }
}
