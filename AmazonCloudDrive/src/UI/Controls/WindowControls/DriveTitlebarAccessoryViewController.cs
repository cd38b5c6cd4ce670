/*
 * Titlebar accessory that shows a non-editable label as the window title, pinned to the view's
 * leading edge and vertical center.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;
using ObjCRuntime;

namespace Amazon.CloudDrive.UI.Controls.WindowControls
{
    public class DriveTitlebarAccessoryViewController : NSTitlebarAccessoryViewController
    {
        NSTextField _titleTextField;

        /// <summary>
        /// Title, font and color are set first because AddSubViews reads them. WindowTitleFrameSize
        /// is set last because its setter measures the label, which would still be null earlier.
        /// </summary>
        public DriveTitlebarAccessoryViewController(CGSize windowTitleFrameSize, string title)
        {
            Title = title;
            TitleFont = NSFont.SystemFontOfSize(13);
            TitleColor = NSColor.LabelColor;
            View = new NSView(new CGRect(CGPoint.Empty, windowTitleFrameSize));
            AddSubViews();
            WindowTitleFrameSize = windowTitleFrameSize;
        }

        void AddSubViews()
        {
            _titleTextField = new NSTextField()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Title ?? string.Empty,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = TitleFont,
                TextColor = TitleColor
            };

            View.AddSubview(_titleTextField);

            View.AddConstraints([
                NSLayoutConstraint.Create(_titleTextField, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, View, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_titleTextField, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0),
            ]);
        }

        CGSize _windowTitleFrameSize;
        public CGSize WindowTitleFrameSize
        {
            get { return _windowTitleFrameSize; }
            set
            {
                // Only modify if we need to
                if (!value.Equals(_windowTitleFrameSize))
                {
                    // Save & change
                    _windowTitleFrameSize = value;
                    // Width is half of the given width plus the label's intrinsic width, rounded
                    // up, so 400 and 81 give ceil(240.5) = 241; the height is taken as given.
                    View.SetFrameSize(new CGSize(
                        NMath.Ceiling((value.Width + _titleTextField.IntrinsicContentSize.Width) / 2f),
                        value.Height));
                    View.NeedsDisplay = true;
                }
            }
        }

        public NSColor TitleColor { get; set; }

        public NSFont TitleFont { get; set; }

        /// <summary>
        /// Re-applies TitleColor and TitleFont, so changes made after construction reach the label
        /// only when the view next appears.
        /// </summary>
        public override void ViewWillAppear()
        {
            _titleTextField.TextColor = TitleColor;
            _titleTextField.Font = TitleFont;
            base.ViewWillAppear();
        }

        /// <summary>
        /// The label is disposed only when disposing is true, but the reference is cleared in both
        /// cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _titleTextField?.Dispose();
            }
            _titleTextField = null;
            base.Dispose(disposing);
        }
    }
}
