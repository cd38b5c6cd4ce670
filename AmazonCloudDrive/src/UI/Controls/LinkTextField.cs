/*
 * Text field styled as an underlined link that reports single clicks to TextFieldClickedAction.
 * AwakeFromNib installs the click recognizer and builds the link attributes, so LinkText depends
 * on it having run to get that styling. Setting LinkText replaces the displayed string and asks
 * layout to measure it again. The pointing-hand cursor covers the whole bounds.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls
{
    [Register(nameof(LinkTextField))]
    public class LinkTextField : NSTextField
    {
        string _linkText;

        public Action<LinkTextField> TextFieldClickedAction { get; set; }

        NSStringAttributes _linkAttributes;

        public string LinkText
        {
            get => _linkText;
            set
            {
                _linkText = value;
                var text = new NSAttributedString(_linkText, _linkAttributes);
                AttributedStringValue = text;
                // The intrinsic size depends on the text length, so Auto Layout has to query it
                // again.
                InvalidateIntrinsicContentSize();
            }
        }

        public float Padding {get;set;}

        public LinkTextField (IntPtr handle) : base(handle)
        {
        }

        [Export ("initWithCoder:")]
        public LinkTextField(NSCoder coder) : base(coder)
        {
            if (coder == null)
            {
                throw new ArgumentNullException(nameof(coder));
            }
        }

        public LinkTextField ()
        {
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            // Inflate widens the rectangle by Padding on both the left and the right. With Padding
            // 4, a dirty rect 100 points wide becomes 108 wide and starts 4 points further left;
            // the height is unchanged.
            var paddedRect = CGRect.Inflate(dirtyRect, (nfloat) Padding, 0);
            base.DrawRect(paddedRect);
        }

        public override void AwakeFromNib()
        {
            ResetCursorRects();

            // Each recognized single click calls OnClick, which forwards to TextFieldClickedAction
            // when one is set.
            var recognizer = new NSClickGestureRecognizer (OnClick);
            recognizer.NumberOfClicksRequired = 1;
            AddGestureRecognizer (recognizer);

            // A negative StrokeWidth both strokes and fills the glyphs, which thickens them;
            // BaselineOffset 5 raises the text by 5 points.
            _linkAttributes = new NSStringAttributes()
            {
                ForegroundColor = UIExtensions.SecondaryTextColor,
                UnderlineColor = UIExtensions.SecondaryTextColor,
                UnderlineStyle = (int)NSUnderlineStyle.Single,
                StrokeWidth = -1,
                BaselineOffset = 5
            };

            BackgroundColor = NSColor.Clear;
        }

        public override void ResetCursorRects()
        {
            AddCursorRect (Bounds, NSCursor.PointingHandCursor);
            base.ResetCursorRects ();
        }

        void OnClick()
        {
            if (TextFieldClickedAction != null)
            {
                TextFieldClickedAction.Invoke (this);
            }
        }
    }
}
