/*
 * Draws a large rounded button whose image sits in the middle and whose title, if any, sits under
 * or over the image, using its own coordinate maths rather than a cell layout. The constructor
 * sets the stroke, stroke width and corner radius. HandleMouseEvent changes only FillColor and
 * then hands the event to the base class. DrawSubviewInRect places the image and title inside the
 * rectangle it is given, using ImageSize and FontSize as set by callers.
 */
using System.Runtime.InteropServices;
using AppKit;
using CoreGraphics;
using Foundation;

using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls.Buttons
{
    public class BigSelectableButton : PhotosButton
    {
        private const float ImageToTextPadding = 20.5f;
        private const float HorizontalTitlePadding = 20f;

        /// <summary>
        /// Passes a fixed 216 by 189 size to the PhotosButton constructor and outlines the button
        /// with a 1-point Secondary4 stroke and 12-point corners.
        /// </summary>
        public BigSelectableButton()
            : base(new CGSize(216, 189))
        {
            StrokeColor = UIExtensions.GetNSColor(Theme.Colors.Secondary4, 255);
            StrokeWidth = 1;
            CornerRadius = 12;
        }

        /// <summary>
        /// Width and height of the box the image is drawn into; the image is scaled to this box
        /// rather than drawn at its own size.
        /// </summary>
        public CGSize ImageSize
        {
            get;
            set;
        }

        /// <summary>
        /// Point size for the title's system font; it stays 0 unless assigned.
        /// </summary>
        public float FontSize
        {
            get;
            set;
        }

        /// <summary>
        /// Entering fills the button with the same Secondary4 colour as its stroke, and exiting
        /// clears the fill; other event types leave FillColor unchanged.
        /// </summary>
        protected override void HandleMouseEvent(NSEventType type)
        {
            switch (type)
            {
                case NSEventType.MouseEntered:
                    FillColor = UIExtensions.GetNSColor(Theme.Colors.Secondary4, 255);
                    break;
                case NSEventType.MouseExited:
                    FillColor = NSColor.Clear;
                    break;
            }

            base.HandleMouseEvent(type);
        }

        protected override void DrawSubviewInRect(CGRect rect)
        {
            // y stays 0 when there is no image, and the title step below reads y == 0 as "no
            // image" and centres the text vertically instead.
            NFloat imageY = 0, x = 0, y = 0;

            bool hasText = !string.IsNullOrEmpty(Title);

            if (Image != null)
            {
                // Example with rect 216 by 189, ImageSize 64 by 64 and a title: x = 76, imageY =
                // 62.5 - 20.5 = 42, and y = 106 marks the image's far edge.
                x = (rect.Width - ImageSize.Width) / 2;
                imageY = (rect.Height - ImageSize.Height) / 2;
                if (hasText)
                {
                    imageY -= ImageToTextPadding;
                }

                y = imageY + ImageSize.Height;

                Image.Draw(new CGRect(x, imageY, ImageSize.Width, ImageSize.Height));
            }

            if (hasText)
            {
                NSStringAttributes attributes = new NSStringAttributes
                {
                    Font = NSFont.SystemFontOfSize(FontSize),
                    ForegroundColor = TextColor,
                    ParagraphStyle = new NSMutableParagraphStyle
                    {
                        Alignment = NSTextAlignment.Center,
                        LineBreakMode = NSLineBreakMode.WordWrapping
                    }
                };
                NSStringAttributes textAttributes = attributes;
                // The text box is the width minus 20 points on each side (176 of 216) and a
                // quarter of the height (47.25 of 189). The measured size is clamped to that box.
                NFloat w = rect.Width - HorizontalTitlePadding * 2;
                NFloat h = rect.Height / 4; // 1/4 of the button height. should fit 2 lines of text.
                NSAttributedString titleText = new NSAttributedString(Title, textAttributes);
                CGSize size = titleText.BoundingRectWithSize(new CGSize(w, h), NSStringDrawingOptions.UsesLineFragmentOrigin).Size;

                x = (rect.Width - size.Width) / 2;
                // Continuing the example, the title starts at 106 + 20.5 = 126.5, one padding
                // beyond the image's far edge.
                y = y > 0 ? y + ImageToTextPadding : (rect.Height - size.Height) / 2;

                titleText.DrawString(new CGRect(x, y, size.Width, size.Height));
            }
        }
    }
}
