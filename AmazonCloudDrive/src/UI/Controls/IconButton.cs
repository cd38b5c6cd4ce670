/*
 * A button that paints itself. It fills the area to redraw with a color that follows the mouse
 * state, then draws its image and a bold title placed according to ImagePosition, OuterPadding and
 * ContentPadding. Mouse tracking, mouse down and activation all go through OnMouseEvent, which
 * picks CurrentColor and asks for a redraw. IntrinsicContentSize measures the title and image so
 * that Auto Layout can size the button. Initialize replaces several property defaults, so callers
 * must set colors and paddings after construction for them to take effect.
 */
namespace Amazon.CloudDrive.UI.Controls
{
    using System;

    using AppKit;

    using CoreGraphics;

    using Helpers;

    using ObjCRuntime;
    using Amazon.CloudDrive.Helpers;
    using Foundation;

    public class IconButton : NSButton
    {
        /// <summary>
        /// The tracking area is rebuilt on every UpdateTrackingAreas call, and it is disposed in
        /// Dispose.
        /// </summary>
        private NSTrackingArea _trackingArea;

        /// <summary>
        /// This is the fill used by the next DrawRect. It is changed only by OnMouseEvent and
        /// starts as clear.
        /// </summary>
        protected NSColor CurrentColor = NSColor.Clear;

        /// <summary>
        /// OuterPadding is the gap between the edge of Bounds and the image for side, above and
        /// below positions. IntrinsicContentSize adds it on both sides of each dimension.
        /// </summary>
        public virtual float OuterPadding { get; set; } = 24;
        public float FontSize { get; set; } = 15f;
        public NSColor HoverBackgroundColor { get; set; } = UIExtensions.ButtonBackgroundHoverColor;
        public NSColor BackgroundColor { get; set; } = NSColor.Clear;
        public NSColor ActiveBackgroundColor { get; set; } = UIExtensions.ButtonBackgroundActiveColor;
        public NSColor TextColor { get; set; } = UIExtensions.ButtonTextColor;
        public NSCursor Cursor { get; set; } = NSCursor.PointingHandCursor;
        public IconButton()
        {
            Initialize();
        }

        public IconButton(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        /// <summary>
        /// This runs after the property initializers, so it overrides them. OuterPadding becomes 0
        /// instead of 24, FontSize becomes 16 instead of 15, and the hover and active fills become
        /// clear.
        /// </summary>
        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;

            // Activated is treated as a mouse up, so after a click the fill goes back from the
            // active color to the hover color.
            Activated += OnActivated;

            ActiveBackgroundColor = HoverBackgroundColor = NSColor.Clear;
            TextColor = UIExtensions.GetNSColor(Theme.Colors.Secondary2);
            ContentPadding = 1;
            OuterPadding = 0;
            FontSize = 16;
        }

        private void OnActivated(object sender, EventArgs args)
        {
            OnMouseEvent(NSEventType.LeftMouseUp);
        }

        /// <summary>
        /// Mouse down gives the active color, mouse up and mouse entered give the hover color, and
        /// mouse exited gives BackgroundColor. Any other event type keeps the current color but
        /// still triggers a redraw.
        /// </summary>
        private void OnMouseEvent(NSEventType eventType)
        {
            switch (eventType)
            {
                case NSEventType.LeftMouseDown:
                    CurrentColor = ActiveBackgroundColor;
                    break;
                case NSEventType.LeftMouseUp:
                case NSEventType.MouseEntered:
                    CurrentColor = HoverBackgroundColor;
                    break;
                case NSEventType.MouseExited:
                    CurrentColor = BackgroundColor;
                    break;
            }

            NeedsDisplay = true;
        }

        /// <summary>
        /// ContentPadding is the gap between the image and the title, both when drawing and when
        /// measuring.
        /// </summary>
        public virtual float ContentPadding { get; set; }

        public virtual bool Selected { get; set; }

        /// <summary>
        /// Positions are computed from Bounds, so layout stays right when only part of the view
        /// is redrawn.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            // Only the area to redraw is filled. With the default clear colors, no background is
            // visible.
            var dirtyRectPath = NSBezierPath.FromRect(dirtyRect);
            var x = (nfloat)0;
            var y = (nfloat)0;
            var currentTarget = CurrentColor;
            currentTarget.SetFill();

            dirtyRectPath.Fill();

            // An image is drawn only if one is set and the position is not NoImage. Positions that
            // are not listed leave x and y at 0.
            if (Image is { } && ImagePosition != NSCellImagePosition.NoImage)
            {
                switch (ImagePosition)
                {
                    case NSCellImagePosition.ImageOnly:
                        // The image is centered, with halves rounded up. For example, a width of
                        // 41 and an image 16 wide gives x = 13.
                        x = Bounds.X + NMath.Ceiling((Bounds.Width - Image.Size.Width) / 2);
                        y = Bounds.Y + NMath.Ceiling((Bounds.Height - Image.Size.Height) / 2);
                        break;
                    case NSCellImagePosition.ImageLeft:
                        x = Bounds.X + OuterPadding;
                        y = Bounds.Y + (NMath.Ceiling((Bounds.Height - Image.Size.Height) / 2));
                        break;
                    case NSCellImagePosition.ImageRight:
                        // The image's right edge sits OuterPadding in from the right side of
                        // Bounds.
                        x = Bounds.X + Bounds.Width - Image.Size.Width - OuterPadding;
                        y = Bounds.Y + (NMath.Ceiling((Bounds.Height - Image.Size.Height) / 2));
                        break;
                    case NSCellImagePosition.ImageBelow:
                        x = Bounds.X + NMath.Ceiling((Bounds.Width - Image.Size.Width) / 2);
                        // The image is centered horizontally and sits OuterPadding in from the
                        // high y edge of Bounds.
                        y = Bounds.Y + Bounds.Height - Image.Size.Height - OuterPadding;
                        break;
                    case NSCellImagePosition.ImageAbove:
                        x = Bounds.X + NMath.Ceiling((Bounds.Width - Image.Size.Width )/ 2);
                        y = Bounds.Y + OuterPadding;
                        break;
                }

                Image.Draw(new CGRect(x, y, Image.Size.Width, Image.Size.Height));
            }

            // The title is drawn for every position except ImageOnly, and it is measured with the
            // same attributes used to draw it.
            if (!string.IsNullOrEmpty(Title) && ImagePosition != NSCellImagePosition.ImageOnly)
            {
                TextColor.SetFill();
                var stringAttributes = new NSStringAttributes
                {
                    Font = NSFont.BoldSystemFontOfSize(FontSize),
                    ForegroundColor = TextColor,
                    ParagraphStyle = new NSMutableParagraphStyle
                    {
                        Alignment = NSTextAlignment.Center
                    }
                };

                var titleStringSize = NSStringDrawing_NSString.StringSize(new NSString(Title), stringAttributes);

                // Starting from the image's origin makes the title follow the image for every
                // position that has an image.
                var titleX = x;
                var titleY = y;

                switch (Image is { } ? ImagePosition : NSCellImagePosition.NoImage)
                {
                    case NSCellImagePosition.NoImage:
                        titleX = Bounds.X + NMath.Ceiling((Bounds.Width - titleStringSize.Width) / 2);
                        titleY = Bounds.Y + NMath.Ceiling((Bounds.Height - titleStringSize.Height) / 2);
                        break;
                    case NSCellImagePosition.ImageLeft:
                        // Image positions below also read Image.Size; without an Image the title
                        // is centred as for NoImage.
                        titleX = titleX + Image.Size.Width + ContentPadding;
                        titleY = Bounds.Y + (NMath.Ceiling((Bounds.Height - titleStringSize.Height) / 2));
                        break;
                    case NSCellImagePosition.ImageRight:
                        // The title ends ContentPadding before the image. For example, width 100,
                        // image 16 and OuterPadding 0 put the image at x = 84. A title 40 wide
                        // with ContentPadding 1 then starts at x = 43.
                        titleX = titleX - titleStringSize.Width - ContentPadding;
                        titleY = Bounds.Y + (NMath.Ceiling((Bounds.Height - titleStringSize.Height) / 2));
                        break;
                    case NSCellImagePosition.ImageBelow:
                        // The title is centered on the image's x range: a 40-wide title over a
                        // 16-wide image starts 12 before the image. It sits below the image's y,
                        // separated by ContentPadding.
                        titleX = titleX - NMath.Ceiling((titleStringSize.Width - Image.Size.Width) / 2);
                        titleY = titleY - titleStringSize.Height - ContentPadding;
                        break;
                    case NSCellImagePosition.ImageAbove:
                        // The title is centered on the image using halves rounded up. A 41-wide
                        // title and a 16-wide image give x - 21 + 8, which is 13 before the image.
                        titleX = titleX - NMath.Ceiling(titleStringSize.Width / 2) + NMath.Ceiling(Image.Size.Width / 2);
                        titleY = titleY + Image.Size.Height + ContentPadding;
                        break;
                }

                var stringTitle = new NSAttributedString(Title, stringAttributes);
                stringTitle.DrawString(new CGRect(titleX, titleY, titleStringSize.Width, titleStringSize.Height));
            }
        }

        /// <summary>
        /// The custom cursor covers the whole button.
        /// </summary>
        public override void ResetCursorRects()
        {
            AddCursorRect(Bounds, Cursor);
            base.ResetCursorRects();
        }
        
        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent is null) throw new ArgumentNullException(nameof(theEvent));

            // Hover coloring applies only while the button is enabled. Exit and mouse down always
            // update the color, so a disabled button still drops back to BackgroundColor when the
            // mouse leaves.
            if (Enabled)
            {
                OnMouseEvent(theEvent.Type);
            }
            
			base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent is null) throw new ArgumentNullException(nameof(theEvent));

            OnMouseEvent(theEvent.Type);
			base.MouseExited(theEvent);
        }
        
        public override void MouseDown(NSEvent theEvent)
        {
            if (theEvent is null) throw new ArgumentNullException(nameof(theEvent));

            OnMouseEvent(theEvent.Type);
			base.MouseDown(theEvent);
        }

		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();
			if (_trackingArea != null) 
				RemoveTrackingArea(_trackingArea);
			// The area is built from the current Bounds, so it has to be replaced whenever
			// tracking areas are updated. ActiveAlways lets hover work even when the window is not
			// key.
			_trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, this, null);
			AddTrackingArea(_trackingArea);
		}

        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;
                // A disabled button is drawn at half opacity.
                AlphaValue = value ? 1 : 0.5f;
                NeedsDisplay = true;
            }
        }

		protected override void Dispose(bool disposing)
		{
			_trackingArea?.Dispose();
            _trackingArea = null;
            base.Dispose(disposing);
		}

        public override CGSize IntrinsicContentSize
        {
            get
            {
                // Both sizes start at zero, so a button with no title and no image gets only the
                // outer padding.
                var contentSize = (nfloat)0;
                var contentHeight = (nfloat)0;
                if (!string.IsNullOrEmpty(Title) && ImagePosition != NSCellImagePosition.ImageOnly)
                {
                    var stringAttributes = new NSStringAttributes
                    {
                        Font = NSFont.BoldSystemFontOfSize(FontSize),
                        ForegroundColor = TextColor,
                        ParagraphStyle = new NSMutableParagraphStyle
                        {
                            Alignment = NSTextAlignment.Center
                        }
                    };

                    var titleStringSize = NSStringDrawing_NSString.StringSize(new NSString(Title), stringAttributes);
                    contentSize += titleStringSize.Width;
                    contentHeight += titleStringSize.Height;
                }

                // An image set with position NoImage adds nothing to the size.
                if (Image is { } && ImagePosition != NSCellImagePosition.NoImage)
                {
                    switch (ImagePosition)
                    {
                        case NSCellImagePosition.ImageOnly:
                            // ImageOnly uses only the image size. The title was skipped above for
                            // this position.
                            contentSize = Image.Size.Width;
                            contentHeight = Image.Size.Height;
                            break;
                        case NSCellImagePosition.ImageLeft:
                        case NSCellImagePosition.ImageRight:
                            // Side images add their width plus ContentPadding, and the height
                            // becomes the larger of the two. For example, a 40x18 title with a
                            // 16x16 image and ContentPadding 1 gives 57x18.
                            contentSize = contentSize + Image.Size.Width + ContentPadding;
                            contentHeight = NMath.Max(contentHeight, Image.Size.Height);
                            break;                        
                        case NSCellImagePosition.ImageAbove:
                        case NSCellImagePosition.ImageBelow:
                            // Above and below images only add height, so the width stays the
                            // title's width.
                            contentHeight = contentHeight + Image.Size.Height + ContentPadding;
                            break;
                    }
                }

                // OuterPadding is added on both sides. With the Initialize value of 0, nothing is
                // added.
                contentSize = contentSize + (OuterPadding * 2);
                contentHeight = contentHeight + (OuterPadding * 2);

                return new CGSize(contentSize, contentHeight);
            }
        }
    }
}
