/*
 * A button that draws its own look. The border is turned off and DrawRect paints the background,
 * bottom bar, image and title from the colour, size and padding properties. Mouse handlers keep
 * two flags, hover and pressed, and ask for a redraw. The Current* properties turn those flags and
 * Enabled into the colours and opacity used when drawing. IntrinsicContentSize and DrawRect
 * measure the image and title the same way, so the drawn row matches the measured size. The static
 * factories only set property values, and the secondary style also adds a layer border.
 */
using System;
using Amazon.CloudDrive.Helpers;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Amazon.CloudDrive.UI.Controls
{
    /// <summary>
    /// Themed button of the app. It draws its own background, bottom bar, image and title, and
    /// takes the normal, hover or active (pressed) colours from the mouse. The static factories
    /// build the hyperlink, primary, secondary, image and image-with-text styles.
    /// </summary>
    [Register("DriveButton")]
    public class DriveButton : BaseDriveButton
    {
        private const float DefaultFontSize = 13f;
        private const float DefaultImageSize = 16f;

        /// <summary>
        /// True from MouseEntered until MouseExited.
        /// </summary>
        private bool _hovered;
        /// <summary>
        /// True only during MouseDown's base call. Leaving the button also clears it.
        /// </summary>
        private bool _pressed;
        /// <summary>
        /// Empty means the image's own size is used (see ImageSize).
        /// </summary>
        private CGSize _imageSize = CGSize.Empty;

        public DriveButton()
        {
            // Turning off Bordered stops the system bezel from being drawn under the custom
            // background.
            Bordered = false;
            Title = string.Empty;
        }

        public DriveButton(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Called when the button is loaded from a storyboard or nib; the base has no coder
        /// constructor, so the button starts as a code-built one.
        /// </summary>
        [Export("initWithCoder:")]
        public DriveButton(NSCoder coder) : this()
        {
        }

        /// <summary>
        /// Raised after the hover flag changes and a redraw is requested, carrying the mouse event
        /// that caused it.
        /// </summary>
        public event EventHandler<NSEvent> MouseEnter;
        public event EventHandler<NSEvent> MouseExit;

        public NSColor NormalBackgroundColor { get; set; } = NSColor.Clear;
        public NSColor HoverBackgroundColor { get; set; } = NSColor.Clear;
        public NSColor ActiveBackgroundColor { get; set; } = NSColor.Clear;

        public NSColor NormalTextColor { get; set; } = UIExtensions.ButtonTextColor;
        public NSColor HoverTextColor { get; set; } = UIExtensions.ButtonTextColor;
        public NSColor ActiveTextColor { get; set; } = UIExtensions.ButtonTextColor;

        public NSColor NormalBottomBarColor { get; set; } = NSColor.Clear;
        public NSColor ActiveBottomBarColor { get; set; } = NSColor.Clear;
        /// <summary>
        /// Height of the band from y = 0 up to this value. It adds to the intrinsic height, and
        /// content is centred in the area above it.
        /// </summary>
        public float BottomBarHeight { get; set; }

        public float ImageOpacity { get; set; } = 1f;
        public float ImageOpacityOnHover { get; set; } = 1f;
        public float ImageActiveOpacity { get; set; } = 1f;

        /// <summary>Space between the image and the title.</summary>
        public float ImagePadding { get; set; }

        /// <summary>
        /// Added on both sides in IntrinsicContentSize only. DrawRect centres content in Bounds and
        /// does not use the padding.
        /// </summary>
        public float HorizontalPadding { get; set; } = 12f;
        public float VerticalPadding { get; set; } = 6f;
        /// <summary>
        /// Shifts only the drawn title, not the measured size.
        /// </summary>
        public float TextVerticalOffset { get; set; }
        public NSUnderlineStyle TextUnderlineStyle { get; set; } = NSUnderlineStyle.None;

        /// <summary>Clips the image to a circle (avatars).</summary>
        public bool RoundImage { get; set; }

        /// <summary>Radius of each corner of the background; NaN or 0 leaves the corner square.</summary>
        public LayoutParams CornerRadius { get; set; } = LayoutParams.FromLTRB(0);

        private float _fontSize = DefaultFontSize;
        public float FontSize
        {
            get => _fontSize;
            set
            {
                _fontSize = value;
                // Font is replaced so that TitleSize measures with the new size, and layout is
                // asked to fetch a new intrinsic size.
                Font = UIExtensions.GetEmberFontOrDefault(value);
                InvalidateIntrinsicContentSize();
            }
        }

        public bool IsHovered => _hovered;

        /// <summary>
        /// No padding, so the intrinsic size is just the underlined title, drawn on a clear
        /// background.
        /// </summary>
        public static DriveButton HyperlinkButton(string title, float fontSize = DefaultFontSize)
        {
            return new DriveButton
            {
                Title = title ?? string.Empty,
                FontSize = fontSize,
                HorizontalPadding = 0,
                VerticalPadding = 0,
                TextUnderlineStyle = NSUnderlineStyle.Single,
                NormalTextColor = UIExtensions.AccentColor,
                HoverTextColor = UIExtensions.HoverFontColor,
                ActiveTextColor = UIExtensions.HoverFontColor
            };
        }

        public static DriveButton PrimaryButton(string title)
        {
            return new DriveButton
            {
                Title = title ?? string.Empty,
                FontSize = DefaultFontSize,
                CornerRadius = LayoutParams.FromLTRB(4),
                NormalBackgroundColor = UIExtensions.AccentColor,
                HoverBackgroundColor = UIExtensions.GetNSColor(Theme.Colors.Accent2),
                ActiveBackgroundColor = UIExtensions.GetNSColor(Theme.Colors.Accent3),
                NormalTextColor = NSColor.White,
                HoverTextColor = NSColor.White,
                ActiveTextColor = NSColor.White
            };
        }

        public static DriveButton SecondaryButton(string title)
        {
            var button = new DriveButton
            {
                Title = title ?? string.Empty,
                FontSize = DefaultFontSize,
                CornerRadius = LayoutParams.FromLTRB(4),
                NormalBackgroundColor = UIExtensions.BackgroundColor,
                HoverBackgroundColor = UIExtensions.ButtonBackgroundHoverColor,
                ActiveBackgroundColor = UIExtensions.ButtonBackgroundActiveColor
            };
            // Setting WantsLayer gives the view a backing layer, so Layer is non-null before the
            // border is set on it.
            button.WantsLayer = true;
            button.Layer.BorderWidth = 1;
            button.Layer.BorderColor = UIExtensions.DividerColor?.CGColor;
            return button;
        }

        /// <summary>
        /// Sets the private _imageSize from inside the class. An empty imageSize falls back to the
        /// image's own size.
        /// </summary>
        public static DriveButton ImageButton(NSImage image, CGSize imageSize)
        {
            return new DriveButton
            {
                Image = image,
                _imageSize = imageSize,
                HorizontalPadding = 0,
                VerticalPadding = 0,
                HoverBackgroundColor = UIExtensions.ButtonBackgroundHoverColor,
                ActiveBackgroundColor = UIExtensions.ButtonBackgroundActiveColor
            };
        }

        /// <summary>
        /// The image is square, imageSize points on each side (16×16 by default), with 4 points
        /// between image and title.
        /// </summary>
        public static DriveButton ImageTextButton(NSImage image, string title, float imageSize = DefaultImageSize)
        {
            return new DriveButton
            {
                Image = image,
                _imageSize = new CGSize(imageSize, imageSize),
                Title = title ?? string.Empty,
                FontSize = DefaultFontSize,
                ImagePadding = 4,
                HoverBackgroundColor = UIExtensions.ButtonBackgroundHoverColor,
                ActiveBackgroundColor = UIExtensions.ButtonBackgroundActiveColor
            };
        }

        /// <summary>
        /// A disabled button always shows its normal colours, even when hovered or pressed. Pressed
        /// takes priority over hovered.
        /// </summary>
        public NSColor CurrentBackgroundColor => !Enabled ? NormalBackgroundColor : _pressed ? ActiveBackgroundColor : _hovered ? HoverBackgroundColor : NormalBackgroundColor;

        public NSColor CurrentTextColor => !Enabled ? NormalTextColor : _pressed ? ActiveTextColor : _hovered ? HoverTextColor : NormalTextColor;

        /// <summary>
        /// Only the pressed state changes the bar. Hover and Enabled do not affect it.
        /// </summary>
        public NSColor CurrentBottomBarColor => _pressed ? ActiveBottomBarColor : NormalBottomBarColor;

        /// <summary>
        /// Unlike the colours, the opacity ignores Enabled.
        /// </summary>
        public float CurrentImageOpacity => _pressed ? ImageActiveOpacity : _hovered ? ImageOpacityOnHover : ImageOpacity;

        /// <summary>
        /// A null or empty Title measures 0×0. Otherwise the width comes from the font chosen in
        /// TitleAttributes.
        /// </summary>
        private CGSize TitleSize => string.IsNullOrEmpty(Title)
            ? CGSize.Empty
            : new NSAttributedString(Title, TitleAttributes).Size;

        /// <summary>
        /// Falls back to the font for FontSize when Font is null. The underline style is passed as
        /// its int value.
        /// </summary>
        private NSStringAttributes TitleAttributes => new NSStringAttributes
        {
            Font = Font ?? UIExtensions.GetEmberFontOrDefault(FontSize),
            ForegroundColor = CurrentTextColor,
            UnderlineStyle = (int)TextUnderlineStyle
        };

        /// <summary>
        /// No image gives 0×0. Otherwise it is the size a factory set, or the image's own size when
        /// none was set.
        /// </summary>
        private CGSize ImageSize => Image == null ? CGSize.Empty : _imageSize.IsEmpty ? Image.Size : _imageSize;

        public override CGSize IntrinsicContentSize
        {
            get
            {
                var title = TitleSize;
                var image = ImageSize;
                // The gap is added only when both the image and the title have width. For example,
                // a 16-point image, padding 4, and a title 40 wide and 15 high, with the default
                // padding of 12 and 6, give 16+4+40+24 = 84 by max(16,15)+12 = 28.
                var gap = title.Width > 0 && image.Width > 0 ? ImagePadding : 0;
                return new CGSize(
                    image.Width + gap + title.Width + 2 * HorizontalPadding,
                    (nfloat)Math.Max(image.Height, title.Height) + 2 * VerticalPadding + BottomBarHeight);
            }
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            _hovered = true;
            NeedsDisplay = true;
            MouseEnter?.Invoke(this, theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            _hovered = false;
            // Dragging out while holding the button also drops the pressed look.
            _pressed = false;
            NeedsDisplay = true;
            MouseExit?.Invoke(this, theEvent);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // The base call tracks the click and returns when the mouse is released, so the
            // pressed look lasts while the button is held. It is cleared afterwards whether or not
            // the click landed inside.
            _pressed = true;
            NeedsDisplay = true;
            base.MouseDown(theEvent);
            _pressed = false;
            NeedsDisplay = true;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            // Only the L value is used, for every corner and for both radii. FromLTRB(4) gives
            // 4-point rounded corners, while an L of 0 or NaN (NaN > 0 is false) gives a plain
            // rectangle.
            var background = CornerRadius.L > 0
                ? NSBezierPath.FromRoundedRect(Bounds, CornerRadius.L, CornerRadius.L)
                : NSBezierPath.FromRect(Bounds);
            CurrentBackgroundColor?.SetFill();
            background.Fill();

            if (BottomBarHeight > 0)
            {
                CurrentBottomBarColor?.SetFill();
                // The bar spans the full width, from y = 0 up to BottomBarHeight.
                NSBezierPath.FromRect(new CGRect(0, 0, Bounds.Width, BottomBarHeight)).Fill();
            }

            // Image and title are centred together as one row.
            var title = TitleSize;
            var image = ImageSize;
            var gap = title.Width > 0 && image.Width > 0 ? ImagePadding : 0;
            // Left edge of the centred image-plus-title row. For example, width 100 with image 16,
            // gap 4 and title 40 gives x = 20.
            var x = (Bounds.Width - (image.Width + gap + title.Width)) / 2;
            // Vertical centre of the area above the bottom bar. For example, height 28 with no bar
            // gives 14.
            var middle = BottomBarHeight + (Bounds.Height - BottomBarHeight) / 2;

            if (Image != null)
            {
                var imageRect = new CGRect(x, middle - image.Height / 2, image.Width, image.Height);
                if (RoundImage)
                {
                    // Saving and restoring the state keeps the oval clip to the image, so the
                    // title is not clipped.
                    NSGraphicsContext.CurrentContext?.SaveGraphicsState();
                    NSBezierPath.FromOvalInRect(imageRect).AddClip();
                }
                // An empty source rectangle draws the whole image, scaled into imageRect.
                Image.Draw(imageRect, CGRect.Empty, CompositingOperation, CurrentImageOpacity);
                if (RoundImage)
                    NSGraphicsContext.CurrentContext?.RestoreGraphicsState();
                // Moves x past the image and the gap, so the title starts right after them.
                x += image.Width + gap;
            }

            if (title.Width > 0)
            {
                // Drawn with the same attributes used for measuring, so the text fits the width
                // that was laid out.
                new NSString(Title).DrawAtPoint(new CGPoint(x, middle - title.Height / 2 + TextVerticalOffset), TitleAttributes);
            }
        }
    }
}
