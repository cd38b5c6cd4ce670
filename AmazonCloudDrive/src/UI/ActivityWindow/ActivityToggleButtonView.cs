/*
 * Draws a clickable header bar with a caret to the left of a header label and an info label
 * centred in the bar, and reports each mouse-up through the Clicked observable. Activate and
 * Deactivate switch between an expanded look (down caret, bold header, highlighted background) and
 * a collapsed look (right caret, regular header, white background). A tracking area rebuilt on
 * every UpdateTrackingAreas drives MouseEntered and MouseExited. These record the hover state and
 * call ResetCursorRects, which changes the background and the pointing-hand cursor. Hover changes
 * the background only while the bar is inactive, so moving the mouse away does not erase the
 * active highlight.
 */
using System;
using AppKit;
using CoreGraphics;
using System.Reactive;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.ActivityWindow
{
    public class ActivityToggleButtonView : NSView
    {
        /// <summary>
        /// Caret fill colour, given as red, green, blue and alpha components from 0 to 255.
        /// </summary>
        static readonly NSColor CaretColor = UIExtensions.FromHex(106, 115, 122, 255);

        NSTrackingArea _mouseTrackingArea;
        /// <summary>
        /// Created in Initialize and exposed read-only as Clicked; it emits Unit.Default on every
        /// mouse-up.
        /// </summary>
        SubjectLite<Unit> _clicked;
        /// <summary>
        /// Decides which caret DrawRect draws, and stops the hover code from changing the
        /// background while set.
        /// </summary>
        bool _isActive;
        bool _isHovering;
        NSTextField _headerTextView;
        NSTextField _infoTextView;

        public ActivityToggleButtonView()
        {
            Initialize();
        }

        public string HeaderText
        {
            // Works in an object initializer because the constructor has already created the text
            // field.
            get => _headerTextView.StringValue;
            set => _headerTextView.StringValue = value;
        }

        public string InfoText
        {
            get => _infoTextView.StringValue;
            set => _infoTextView.StringValue = value;
        }

        public void Activate()
        {
            _isActive = true;
            this.SetBackgroundColor(UIExtensions.BackupHoverRowColor);
            _headerTextView.Font = NSFont.BoldSystemFontOfSize(12);
            // Marking the view for redisplay makes DrawRect run again so the caret switches shape.
            NeedsDisplay = true;
        }

        public void Deactivate()
        {
            _isActive = false;
            this.SetBackgroundColor(NSColor.White);
            _headerTextView.Font = NSFont.SystemFontOfSize(12);
            NeedsDisplay = true;
        }

        public IObservable<Unit> Clicked => _clicked;

        void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;

            this.SetBackgroundColor(NSColor.White);

            Layer.BorderWidth = 0.5f;
            Layer.BorderColor = Theme.Colors.Accent3.GetNSColor(255).CGColor;

            _clicked = new SubjectLite<Unit>();

            CreateAndAddViews();
        }

        private void CreateAndAddViews()
        {
            _headerTextView = new NSTextField()
            {
                Font = NSFont.SystemFontOfSize(12),
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = string.Empty,
                Identifier = "_headerTextView",
                TextColor = UIExtensions.PrimaryTextColor,
            };

            _infoTextView = new NSTextField()
            {
                Font = NSFont.SystemFontOfSize(11),
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = string.Empty,
                Identifier = "_infoTextView",
                TextColor = UIExtensions.LightFontColor,
            };

            AddSubview(_headerTextView);
            AddSubview(_infoTextView);

            // The header sits 34 points from the leading edge, leaving room for the caret drawn at
            // x + 20. The info label is centred both horizontally and vertically.
            AddConstraints(new []
            {
                NSLayoutConstraint.Create(_headerTextView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_headerTextView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 34),
                NSLayoutConstraint.Create(_infoTextView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_infoTextView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
            });
        }

        /// <summary>
        /// Points right: the tip is at (posX, posY), and the vertical back edge at posX - 5 runs
        /// from posY - 5 to posY + 5, making a triangle 5 wide and 10 tall.
        /// </summary>
        void DrawCollapsedTriangle(nfloat posX, nfloat posY)
        {
            var bezierPath = new NSBezierPath();
            bezierPath.MoveTo(new CGPoint(posX, posY));
            bezierPath.LineTo(new CGPoint(posX - 5, posY - 5));
            bezierPath.LineTo(new CGPoint(posX - 5, posY + 5));
            bezierPath.LineTo(new CGPoint(posX, posY));

            CaretColor.SetFill();
            bezierPath.Fill();
        }

        /// <summary>
        /// The flat edge runs along posY from posX - 5 to posX + 5, with the tip 5 below it at
        /// (posX, posY - 5) in the view's default unflipped coordinates, so the caret points down.
        /// </summary>
        void DrawExpandedTriangle(nfloat posX, nfloat posY)
        {
            var bezierPath = new NSBezierPath();
            bezierPath.MoveTo(new CGPoint(posX, posY - 5));
            bezierPath.LineTo(new CGPoint(posX - 5, posY));
            bezierPath.LineTo(new CGPoint(posX + 5, posY));
            bezierPath.LineTo(new CGPoint(posX, posY - 5));

            CaretColor.SetFill();
            bezierPath.Fill();
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            // The caret is placed from Bounds, so it lands correctly also when only part of the
            // view is redrawn.
            var posX = Bounds.X + 20;
            // The caret sits halfway up the bar; for example, with a height of 41, posY is
            // Bounds.Y + 20.5 and posX is Bounds.X + 20.
            nfloat posY = Bounds.Y + ((float)Bounds.Height / 2);

            // Saving and restoring the graphics state keeps the caret fill colour from leaking
            // into the drawing done by base.DrawRect.
            NSGraphicsContext.CurrentContext.CGContext.SaveState();

            if (_isActive)
            {
                DrawExpandedTriangle(posX, posY);
            }
            else
            {
                DrawCollapsedTriangle(posX, posY);
            }

            NSGraphicsContext.CurrentContext.CGContext.RestoreState();

            base.DrawRect(dirtyRect);
        }

        /// <summary>
        /// The tracking area is rebuilt from the current Bounds each time, and the old one is
        /// removed first so they do not pile up. ActiveAlways keeps hover working even when the
        /// window is not key.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            if (_mouseTrackingArea != null)
            {
                RemoveTrackingArea(_mouseTrackingArea);
            }

            _mouseTrackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, this, null);
            AddTrackingArea(_mouseTrackingArea);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            theEvent.AssertNotNull(nameof(theEvent));

            _isHovering = true;
            // Calls ResetCursorRects directly so the hover background and cursor change at once,
            // without waiting for AppKit to invalidate cursor rects.
            ResetCursorRects();
            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            theEvent.AssertNotNull(nameof(theEvent));

            _isHovering = false;
            ResetCursorRects();
            base.MouseExited(theEvent);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            theEvent.AssertNotNull(nameof(theEvent));

            // A click is reported on mouse-up, with no check that the pointer is still inside the
            // view.
            _clicked.OnNext(Unit.Default);
            base.MouseUp(theEvent);
        }

        /// <summary>
        /// Inactive bars switch between the hover colour and white as the pointer enters and
        /// leaves. Active bars keep the background set by Activate.
        /// </summary>
        public override void ResetCursorRects()
        {
            if (_isHovering)
            {
                if (!_isActive)
                {
                    this.SetBackgroundColor(UIExtensions.BackupHoverRowColor);
                }

                AddCursorRect(Bounds, NSCursor.PointingHandCursor);
            }
            else
            {
                if (!_isActive)
                {
                    this.SetBackgroundColor(NSColor.White);
                }

                RemoveCursorRect(Bounds, NSCursor.PointingHandCursor);
            }

            base.ResetCursorRects();
        }

        protected override void Dispose(bool disposing)
        {
            // The text fields are disposed only on an explicit Dispose, but the references are
            // cleared in both cases.
            if (disposing)
            {
                _headerTextView?.Dispose();
                _infoTextView?.Dispose();
            }

            _headerTextView = null;
            _infoTextView = null;

            base.Dispose(disposing);
        }
    }
}
