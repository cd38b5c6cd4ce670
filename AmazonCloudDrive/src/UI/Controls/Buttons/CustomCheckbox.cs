/*
 * An AppKit switch-style button whose cell is swapped for a nested cell that paints a
 * rounded-square checkbox, a title and an optional subtitle. The button holds the colors and
 * border width, and the cell reads them back by casting ControlView to CustomCheckbox, so the cell
 * draws nothing unless a CustomCheckbox hosts it. Subtitle is stored on the cell. The button's
 * Subtitle setter also invalidates the intrinsic size, because CellSize grows with the subtitle.
 * Initialize replaces Cell, so anything set on the previous cell before that call is lost.
 */
using System;
using System.Linq;

using AppKit;

using CoreGraphics;

using Foundation;

using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls.Buttons
{
    public class CustomCheckbox : NSButton
    {
        /// <summary>
        /// The getter returns null, and the setter does nothing, when Cell is not a
        /// CustomCheckboxCell, for example after outside code assigns another cell.
        /// </summary>
        public string Subtitle
        {
            get { return (Cell as CustomCheckboxCell)?.Subtitle; }
            set
            {
                if (Cell is CustomCheckboxCell cell)
                {
                    cell.Subtitle = value;
                    // CellSize counts the subtitle in both width and height, so layout has to ask
                    // for the size again.
                    InvalidateIntrinsicContentSize();
                }
            }
        }

        /// <summary>
        /// These instance fields are read by the nested cell through ControlView during
        /// DrawWithFrame, not by the button itself.
        /// </summary>
        private readonly NSColor _borderColor = Theme.Colors.Primary.GetNSColor();
        private readonly NSColor _activeColor = Theme.Colors.Accent3.GetNSColor();
        private readonly NSColor _checkmarkColor = Theme.Colors.Background.GetNSColor();
        private readonly float _borderWidth = 1;

        public CustomCheckbox() => Initialize();

        public CustomCheckbox(NSCoder coder) : base(coder)
        {
            if (coder == null)
                throw new ArgumentNullException(nameof(coder));

            _borderColor = Theme.Colors.Primary.GetNSColor();
            _activeColor = Theme.Colors.Accent3.GetNSColor();
            _checkmarkColor = Theme.Colors.Background.GetNSColor();
            _borderWidth = 1;

            // Initialize installs a fresh cell, which would drop the title and state decoded from
            // the archive, so both are captured first and written back afterwards.
            var title = Title;
            var state = State;
            Initialize();
            Title = title;
            State = state;
        }

        public CustomCheckbox(CGRect frame) : base(frame) => Initialize();

        private void Initialize()
        {
            SetButtonType(NSButtonType.Switch);
            BezelStyle = NSBezelStyle.Rounded;
            Font = UIExtensions.GetEmberFontOrDefault(14);

            // From here on, CustomCheckboxCell does all drawing and sizing for the button.
            Cell = new CustomCheckboxCell();
        }

        private class CustomCheckboxCell : NSButtonCell
        {
            private string _subtitle;
            public string Subtitle
            {
                get { return _subtitle; }
                set
                {
                    _subtitle = value;
                    // Redraw is requested only while the cell is attached to a view; a detached
                    // cell just keeps the value.
                    if (ControlView != null)
                        ControlView.NeedsDisplay = true;
                }
            }

            private static readonly NSFont TitleFont = UIExtensions.GetEmberFontOrDefault(14);
            private static readonly NSFont SubtitleFont = UIExtensions.GetEmberFontOrDefault(12);
            private static readonly NSColor SubtitleColor = Theme.Colors.Secondary1.GetNSColor();
            private static readonly float SubtitleTopSpacing = 4;

            /// <summary>
            /// The title block (title plus optional subtitle) is centred vertically in cellFrame,
            /// and the box is centred on the title line. Example: cellFrame.Y 0, Height 40, title
            /// 17 high, no subtitle: renderY 20, contentRenderY 11.5, checkY = 11.5 + (17 - 24) / 2
            /// = 8.
            /// </summary>
            public override void DrawWithFrame(CGRect cellFrame, NSView inView)
            {
                if (inView == null)
                    throw new ArgumentNullException(nameof(inView));

                var ctx = NSGraphicsContext.CurrentContext.CGContext;

                // Leaves without drawing when the host is not a CustomCheckbox, since the colors
                // come from it.
                if (!(ControlView is CustomCheckbox cb))
                    return;

                // Saving and restoring the state keeps the fill, stroke color, line width and caps
                // used for the box out of the text drawing that follows.
                ctx.SaveState();

                var totalHeight = 0f;
                var titleSize = new CGSize(0f, 0f);

                // Without a title, totalHeight stays 0 and titleSize is zero, so the box is
                // centred on the frame midline: checkY = renderY - 12. A subtitle is only measured
                // when there is a title.
                if (!String.IsNullOrEmpty(Title))
                {
                    var attributes = new NSStringAttributes
                    {
                        Font = TitleFont
                    };

                    titleSize = ((NSString)Title).GetBoundingRect(
                        new CGSize(float.MaxValue, float.MaxValue),
                        NSStringDrawingOptions.UsesLineFragmentOrigin,
                        attributes,
                        null).Size;

                    totalHeight = (float)titleSize.Height;
                    if (!String.IsNullOrEmpty(Subtitle))
                    {
                        var subtitleAttributes = new NSStringAttributes
                        {
                            Font = SubtitleFont
                        };

                        var subtitleSize = ((NSString)Subtitle).GetBoundingRect(
                            new CGSize(float.MaxValue, float.MaxValue),
                            NSStringDrawingOptions.UsesLineFragmentOrigin,
                            subtitleAttributes,
                            null).Size;

                        // Height is title + 4 + subtitle, matching where the subtitle rect is
                        // placed later.
                        totalHeight += SubtitleTopSpacing + (float)subtitleSize.Height;
                    }
                }

                var renderY = cellFrame.Y + cellFrame.Height / 2;
                var contentRenderY = renderY - totalHeight / 2;
                var checkY = contentRenderY + (((float)titleSize.Height - CheckboxSize) / 2);

                // checkY is rounded and shifted by half a point, and the box shrinks by 1, so a
                // 1-point stroke centred on the path lands on whole pixels. In the example the box
                // is 23x23 at y 8.5.
                var checkboxRect = new CGRect(cellFrame.X + 0.5f, (float)Math.Round((double)checkY) + 0.5f, CheckboxSize - 1, CheckboxSize - 1);

                var roundedSquarePath = new CGPath();
                roundedSquarePath.AddRoundedRect(checkboxRect, CornerRadius, CornerRadius);

                // Only the On state gets the filled box and checkmark; every other state, mixed
                // included, draws just the outline.
                if (State == NSCellStateValue.On)
                {
                    ctx.AddPath(roundedSquarePath);
                    ctx.SetFillColor(cb._activeColor.CGColor);
                    ctx.FillPath();

                    // With CheckboxSize 24, checkSize is 12, giving points (cx-6, cy), (cx-2,
                    // cy+4) and (cx+6, cy-4) around the box centre.
                    var checkSize = CheckboxSize * 0.5f;
                    var checkCenterX = checkboxRect.GetMidX();
                    var checkCenterY = checkboxRect.GetMidY();

                    var checkmarkPath = new CGPath();
                    checkmarkPath.MoveToPoint(checkCenterX - (checkSize / 2), checkCenterY);
                    checkmarkPath.AddLineToPoint(checkCenterX - (checkSize / 6), checkCenterY + checkSize / 3);
                    checkmarkPath.AddLineToPoint(checkCenterX + checkSize / 2, checkCenterY - checkSize / 3);

                    ctx.SetStrokeColor(cb._checkmarkColor.CGColor);
                    ctx.SetLineWidth(2);
                    ctx.SetLineCap(CGLineCap.Round);
                    ctx.SetLineJoin(CGLineJoin.Round);
                    ctx.AddPath(checkmarkPath);
                    ctx.StrokePath();
                }
                else
                {
                    ctx.AddPath(roundedSquarePath);
                    ctx.SetStrokeColor(cb._borderColor.CGColor);
                    ctx.SetLineWidth(cb._borderWidth);
                    ctx.StrokePath();
                }

                ctx.RestoreState();

                if (!String.IsNullOrEmpty(Title))
                {
                    // Text starts 8 points right of the 24-point box, at X + 32, and takes the
                    // remaining width.
                    var titleRect = new CGRect(
                        cellFrame.X + CheckboxSize + 8,
                        cellFrame.Y,
                        cellFrame.Width - (CheckboxSize + 8),
                        cellFrame.Height);

                    var titleAttributes = new NSStringAttributes
                    {
                        ForegroundColor = cb._borderColor,
                        Font = TitleFont,
                        ParagraphStyle = new NSMutableParagraphStyle
                        {
                            LineBreakMode = NSLineBreakMode.TruncatingTail,
                            Alignment = NSTextAlignment.Left
                        }
                    };

                    var nsTitle = (NSString)Title;
                    // Height is measured at the available width, so the rect matches how the text
                    // lays out in that width.
                    var titleHeight = nsTitle.GetBoundingRect(
                            new CGSize(titleRect.Width, float.MaxValue),
                            NSStringDrawingOptions.UsesLineFragmentOrigin,
                            titleAttributes,
                            null).Size.Height;

                    // The title top shares contentRenderY with the box calculation, which keeps
                    // the box centred on the title line.
                    titleRect.Y = contentRenderY;
                    titleRect.Height = titleHeight;

                    nsTitle.DrawInRect(titleRect, titleAttributes);

                    if (!String.IsNullOrEmpty(Subtitle))
                    {
                        var subtitleAttributes = new NSStringAttributes
                        {
                            ForegroundColor = SubtitleColor,
                            Font = SubtitleFont,
                            ParagraphStyle = new NSMutableParagraphStyle
                            {
                                LineBreakMode = NSLineBreakMode.TruncatingTail,
                                Alignment = NSTextAlignment.Left
                            }
                        };

                        var nsSubtitle = (NSString)Subtitle;
                        // The subtitle rect is not measured; its height is fixed at twice the font
                        // size (24 for 12 pt). It sits 4 points below the title.
                        var lineHeight = SubtitleFont.PointSize * 2;
                        var subtitleRect = new CGRect(titleRect.X, titleRect.Y + titleRect.Height + SubtitleTopSpacing, titleRect.Width, lineHeight);

                        nsSubtitle.DrawInRect(subtitleRect, subtitleAttributes);
                    }
                }
            }

            /// <summary>
            /// The width is the box plus 8 plus the wider of title and subtitle, and 8 points of
            /// padding are added to the height. Example: title 100x17, subtitle 150x15: width
            /// max(132, 182) = 182, height max(24, 17) + 4 + 15 + 8 = 51.
            /// </summary>
            public override CGSize CellSize
            {
                get
                {
                    var totalWidth = CheckboxSize;
                    var totalHeight = CheckboxSize;

                    if (!String.IsNullOrEmpty(Title))
                    {
                        var attributes = new NSStringAttributes
                        {
                            Font = TitleFont
                        };

                        var size = ((NSString)Title).GetBoundingRect(
                            new CGSize(float.MaxValue, float.MaxValue),
                            NSStringDrawingOptions.UsesLineFragmentOrigin,
                            attributes,
                            null).Size;

                        totalWidth += 8 + (float)size.Width;
                        totalHeight = Math.Max(totalHeight, (float)size.Height);

                        if (!String.IsNullOrEmpty(Subtitle))
                        {
                            var subtitleAttributes = new NSStringAttributes
                            {
                                Font = SubtitleFont
                            };

                            var subtitleSize = ((NSString)Subtitle).GetBoundingRect(
                                new CGSize(float.MaxValue, float.MaxValue),
                                NSStringDrawingOptions.UsesLineFragmentOrigin,
                                subtitleAttributes,
                                null).Size;

                            totalWidth = Math.Max(totalWidth, CheckboxSize + 8 + (float)subtitleSize.Width);
                            totalHeight += SubtitleTopSpacing + (float)subtitleSize.Height;
                        }
                    }

                    return new CGSize(totalWidth, totalHeight + 8);
                }
            }
        }

        /// <summary>
        /// Both the button and the nested cell use these shared sizes; CheckboxSize also sets the
        /// text indent and the checkmark scale.
        /// </summary>
        private static readonly float CheckboxSize = 24;
        private static readonly float CornerRadius = 6;
    }
}
