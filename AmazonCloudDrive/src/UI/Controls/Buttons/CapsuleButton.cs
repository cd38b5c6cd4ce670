/*
 * Draws a capsule-shaped button whose corner radius is half its height, with an optional image and
 * title laid out by ImagePosition. The paint colours live in _currentBackgroundColor and
 * _currentTextColor. Three things write them: the Selected setter, OnMouseEvent (fed by the mouse
 * overrides) and DrawRect itself. DrawRect resets them to disabled or resting colours unless the
 * button is selected or _showingMouseColors is set. IntrinsicContentSize measures with the same
 * font, padding and image size that drawing uses. Subclasses configure the style by setting
 * colours, padding and _withBorder in their constructors.
 */
using System;
using System.Runtime.InteropServices;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls.Buttons
{
    public class CapsuleButton : BaseDriveButton
    {
        private bool _isSelected = false;
        private bool _isCollapsed = false;

        /// <summary>
        /// Starts at NFloat.MinValue. IntrinsicContentSize sets it to the larger of ImageSize and
        /// the measured title height.
        /// </summary>
        private NFloat _titleHeight = NFloat.MinValue;
        /// <summary>
        /// These are the colours DrawRect actually paints with, as opposed to the configurable
        /// colour properties below.
        /// </summary>
        private NSColor _currentBackgroundColor = NSColor.Clear;
        private NSColor _currentTextColor = UIExtensions.ButtonTextColor;
        /// <summary>
        /// True while hover or press colours from OnMouseEvent must survive the next DrawRect. A
        /// mouse exit clears it, and so does drawing while disabled.
        /// </summary>
        private bool _showingMouseColors = false;

        /// <summary>
        /// When true, DrawRect strokes the capsule outline in Secondary4. It is set only by
        /// subclasses.
        /// </summary>
        protected bool _withBorder;

        /// <summary>
        /// Read only when Selected is assigned, so changing it on an already selected button shows
        /// nothing until Selected is set again.
        /// </summary>
        public NSColor SelectedBackgroundColor { get; set; } = UIExtensions.ButtonBackgroundHoverColor;

        public NSColor HoverBackgroundColor { get; set; } = UIExtensions.ButtonBackgroundHoverColor;

        public NSColor BackgroundColor { get; set; } = NSColor.Clear;

        public NSColor ActiveBackgroundColor { get; set; } = UIExtensions.ButtonBackgroundActiveColor;

        public NSColor BackgroundColorPressed { get; set; } = UIExtensions.ButtonBackgroundActiveColor;

        public NSColor TextColor { get; set; } = UIExtensions.ButtonTextColor;

        public NSColor TextPressedColor { get; set; } = UIExtensions.ButtonTextColor;

        public NSColor DisabledTextColor { get; set; } = UIExtensions.ButtonTextColor;

        public NSColor DisabledBackgroundColor { get; set; } = UIExtensions.BackgroundColor;

        public bool TextAlwaysBold { get; set; } = true;

        /// <summary>
        /// Gap between the image and the title. OuterPadding is the inset from the capsule's edge.
        /// Both feed IntrinsicContentSize and DrawRect.
        /// </summary>
        public Single ContentPadding { get; set; } = 16.0f;

        public Single OuterPadding { get; set; } = 16.0f;

        public Single FontSize { get; set; } = 15.0f;

        public Single ImageSize { get; set; } = 22.0f;

        /// <summary>
        /// Position restored when Collapsed is cleared. Collapsed writes the base ImagePosition and
        /// never this property.
        /// </summary>
        public NSCellImagePosition ImagePos { get; set; } = NSCellImagePosition.ImageLeft;

        public bool WantsShadow { get; set; } = false;

        /// <summary>
        /// Selecting copies SelectedBackgroundColor into the current fill, and deselecting copies
        /// BackgroundColor. While selected, OnMouseEvent returns early, so hover and press never
        /// change the look.
        /// </summary>
        public bool Selected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                _currentBackgroundColor = value ? SelectedBackgroundColor : BackgroundColor;
                _currentTextColor = TextColor;
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Collapsing switches to ImageOnly. DrawRect also checks _isCollapsed, so the title stays
        /// hidden even if ImagePosition is changed afterwards.
        /// </summary>
        public bool Collapsed
        {
            get
            {
                return _isCollapsed;
            }
            set
            {
                _isCollapsed = value;
                ImagePosition = _isCollapsed ? NSCellImagePosition.ImageOnly : ImagePos;
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// With the default TextAlwaysBold of true, the title is bold whether or not the button is
        /// selected.
        /// </summary>
        private NSFont GetFontBasedOnState()
        {
            if (Selected || TextAlwaysBold)
            {
                return NSFont.BoldSystemFontOfSize(FontSize);
            }
            else
            {
                return NSFont.SystemFontOfSize(fontSize: FontSize);
            }
        }

        /// <summary>
        /// Example with the defaults, a 60-point title and ImageLeft: width = 60 + 22 + 16 = 98,
        /// plus 32 of outer padding gives 130, above the 100 minimum, so the size is 130 by 40.
        /// </summary>
        public override CGSize IntrinsicContentSize
        {
            get
            {
                NFloat minimumWidth = 100;
                NFloat width = 0, height = 40;
                if (!string.IsNullOrEmpty(Title) && ImagePosition != NSCellImagePosition.ImageOnly)
                {
                    NSStringAttributes attributes = new NSStringAttributes
                    {
                        Font = GetFontBasedOnState(),
                        ForegroundColor = TextColor,
                        ParagraphStyle = new NSMutableParagraphStyle { Alignment = NSTextAlignment.Center }
                    };
                    NSStringAttributes textAttributes = attributes;

                    CGSize titleSize = new NSString(Title).StringSize(textAttributes);
                    width = titleSize.Width;
                    _titleHeight = NMath.Max(ImageSize, titleSize.Height);
                }

                if (Image != null && ImagePosition != NSCellImagePosition.NoImage)
                {
                    switch (ImagePosition)
                    {
                        case NSCellImagePosition.ImageOnly:
                            // ImageOnly ignores the title. With defaults, width is 40 - 32 = 8,
                            // and after the outer padding below it becomes 40, a square matching
                            // the fixed height. It is exempt from the 100 minimum.
                            width = height - (OuterPadding * 2);
                            break;
                        case NSCellImagePosition.ImageLeft:
                        case NSCellImagePosition.ImageRight:
                            width += ImageSize + ContentPadding;
                            break;
                        case NSCellImagePosition.ImageBelow:
                        case NSCellImagePosition.ImageAbove:
                            // Only stacked layouts grow taller. Otherwise the height stays fixed
                            // at 40 however tall the title measures.
                            height += ImageSize + ContentPadding;
                            break;
                    }
                }

                width += OuterPadding * 2;
                if (ImagePosition != NSCellImagePosition.ImageOnly)
                {
                    width = NMath.Max(minimumWidth, width);
                }
                return new CGSize(width, height);
            }
        }

        public CapsuleButton()
        {
            WantsLayer = true;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            // A radius of half the height makes the ends semicircles; for example, height 40 gives
            // radius 20. The same radius is reused for the fill path below.
            Layer.CornerRadius = Bounds.Height / 2;
            Layer.MasksToBounds = true;
            // Disabled state takes priority over selection. An unselected, enabled button falls
            // back to its resting colours here unless hover or press colours set before this
            // redraw are showing.
            if (!Enabled)
            {
                _currentBackgroundColor = DisabledBackgroundColor;
                _currentTextColor = DisabledTextColor;
                _showingMouseColors = false;
            }
            else if (!Selected && !_showingMouseColors)
            {
                _currentBackgroundColor = BackgroundColor;
                _currentTextColor = TextColor;
            }

            NSBezierPath path = NSBezierPath.FromRoundedRect(Bounds, Layer.CornerRadius, Layer.CornerRadius);
            _currentBackgroundColor.SetFill();
            path.Fill();
            if (_withBorder)
            {
                UIExtensions.GetNSColor(Theme.Colors.Secondary4, 255).SetStroke();
                path.Stroke();
            }

            // These stay 0 when there is no image. The title placement below starts from them, so
            // the left, right, above and below cases are anchored to the image's origin.
            NFloat imageX = 0, imageY = 0;
            if (Image != null && ImagePosition != NSCellImagePosition.NoImage)
            {
                switch (ImagePosition)
                {
                    case NSCellImagePosition.ImageOnly:
                        // Ceiling keeps centred positions on whole points.
                        imageX = Bounds.X + NMath.Ceiling((Bounds.Width - ImageSize) / 2);
                        imageY = Bounds.Y + NMath.Ceiling((Bounds.Height - ImageSize) / 2);
                        break;
                    case NSCellImagePosition.ImageLeft:
                        imageX = Bounds.X + OuterPadding;
                        imageY = Bounds.Y + NMath.Ceiling((Bounds.Height - ImageSize) / (NFloat)2);
                        break;
                    case NSCellImagePosition.ImageRight:
                        imageX = Bounds.X + Bounds.Width - ImageSize - OuterPadding;
                        imageY = Bounds.Y + NMath.Ceiling((Bounds.Height - ImageSize) / (NFloat)2);
                        break;
                    case NSCellImagePosition.ImageBelow:
                        imageX = Bounds.X + NMath.Ceiling((Bounds.Width - ImageSize) / 2);
                        imageY = Bounds.Y + Bounds.Height - ImageSize - OuterPadding;
                        break;
                    case NSCellImagePosition.ImageAbove:
                        imageX = Bounds.X + NMath.Ceiling((Bounds.Width - ImageSize) / 2);
                        imageY = Bounds.Y + OuterPadding;
                        break;
                }

                Image.Draw(new CGRect(imageX, imageY, ImageSize, ImageSize));
            }

            // The title is drawn only when it is not empty, the layout is not ImageOnly and the
            // button is not collapsed.
            if (!string.IsNullOrEmpty(Title) && ImagePosition != NSCellImagePosition.ImageOnly && !_isCollapsed)
            {
                TextColor.SetFill();
                NSStringAttributes attributes = new NSStringAttributes
                {
                    Font = GetFontBasedOnState(),
                    ForegroundColor = Enabled ? _currentTextColor : UIExtensions.GetNSColor(Theme.Colors.Secondary2, 255),
                    ParagraphStyle = new NSMutableParagraphStyle { Alignment = NSTextAlignment.Center, LineBreakMode = NSLineBreakMode.TruncatingTail }
                };

                NSStringAttributes textAttributes = attributes;

                CGSize size = new NSString(Title).StringSize(textAttributes);
                NFloat x = imageX;
                NFloat y = imageY;

                switch (ImagePosition)
                {
                    case NSCellImagePosition.NoImage:
                        x = Bounds.X + NMath.Ceiling((Bounds.Width - size.Width) / 2);
                        y = Bounds.Y + NMath.Ceiling((Bounds.Height - size.Height) / 2);
                        break;
                    case NSCellImagePosition.ImageLeft:
                        x = x + ImageSize + ContentPadding;
                        y = Bounds.Y + NMath.Ceiling((Bounds.Height - size.Height) / 2);
                        break;
                    case NSCellImagePosition.ImageRight:
                        x = x - size.Width - ContentPadding;
                        y = Bounds.Y + NMath.Ceiling((Bounds.Height - size.Height) / 2);
                        break;
                    case NSCellImagePosition.ImageBelow:
                        // This centres the title on the image. For example, with a 60-point title
                        // and a 22-point image, x moves left by 19.
                        x -= NMath.Ceiling((size.Width - ImageSize) / 2);
                        y = y - ImageSize - ContentPadding;
                        break;
                    case NSCellImagePosition.ImageAbove:
                        x = x - NMath.Ceiling(size.Width / 2) + NMath.Ceiling(ImageSize / 2);
                        y = y + size.Height + ContentPadding;
                        break;
                }

                // A wide title placed left of a right-hand image can produce a negative x; it is
                // pulled back to ContentPadding.
                if (x < 0)
                {
                    x = ContentPadding;
                }

                NSAttributedString str = new NSAttributedString(Title, textAttributes);
                var textWidth = size.Width;
                // Example with bounds width 100 and x = 16: a 90-point title needs 106, so
                // textWidth becomes 100 - 32 = 68, and TruncatingTail ends it with an ellipsis.
                if (textWidth + x > Bounds.Width)
                {
                    textWidth = Bounds.Width - 2 * x;
                }
                str.DrawString(new CGRect(x, y, textWidth, size.Height));
            }

            // The shadow is assigned on every redraw while WantsShadow is true. It is never
            // removed here if WantsShadow is later set to false.
            if (WantsShadow)
            {
                Shadow = new NSShadow
                {
                    ShadowBlurRadius = 3,
                    ShadowOffset = new CGSize(0, 2),
                    ShadowColor = NSColor.FromRgba(0, 0, 0, 0.3f)
                };
            }
        }

        /// <summary>
        /// Only this override checks Enabled before forwarding. Exit and press events are always
        /// forwarded, and OnMouseEvent filters them by Enabled itself.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent is null) {
                ArgumentNullException.ThrowIfNull(theEvent);
            }

            if (Enabled)
            {
                OnMouseEvent(theEvent.Type);
            }

            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent is null) {
                ArgumentNullException.ThrowIfNull(theEvent);
            }

            OnMouseEvent(theEvent.Type);

            base.MouseExited(theEvent);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (theEvent is null) {
                ArgumentNullException.ThrowIfNull(theEvent);
            }

            OnMouseEvent(theEvent.Type);

            base.MouseDown(theEvent);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Does nothing when the button is disabled or selected. LeftMouseUp shares the hover
        /// branch, so a release returns to the hover colours. Other event types change no colours
        /// but still request a redraw.
        /// </summary>
        private void OnMouseEvent(NSEventType eventType)
        {
            if (!Enabled)
            {
                return;
            }

            if (Selected)
            {
                return;
            }

            switch (eventType)
            {
                case NSEventType.LeftMouseUp:
                case NSEventType.MouseEntered:
                    _currentBackgroundColor = HoverBackgroundColor;
                    _currentTextColor = TextColor;
                    _showingMouseColors = true;
                    break;
                case NSEventType.MouseExited:
                    _currentBackgroundColor = BackgroundColor;
                    _currentTextColor = TextColor;
                    _showingMouseColors = false;
                    break;
                case NSEventType.LeftMouseDown:
                    _currentBackgroundColor = BackgroundColorPressed;
                    _currentTextColor = TextPressedColor;
                    _showingMouseColors = true;
                    break;
            }

            NeedsDisplay = true;
        }
    }
}
