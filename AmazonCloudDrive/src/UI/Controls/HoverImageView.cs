/*
 * Shows one of two images in a fixed-size view, swapping to the hover image while the pointer is
 * inside and back when it leaves, and reports mouse-downs as an observable stream. The constructor
 * sizes the view and its image child, then installs a tracking area over those bounds, then wraps
 * MouseDownEvent in Clicked. AppKit later calls UpdateTrackingAreas to rebuild the area when the
 * geometry changes. MouseDown raises MouseDownEvent, which feeds every Clicked subscriber. The
 * view takes ownership of both images and disposes them with itself.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using System.Reactive.Linq;

namespace Amazon.CloudDrive.UI.Controls
{
    public class HoverImageView : NSView
    {
        NSImageView _imageView;
        NSTrackingArea _trackingArea;
        NSImage _defaultImage;
        NSImage _hoverImage;

        /// <summary>
        /// Built on MouseDownEvent: each subscription adds its own handler to the event, and
        /// disposing the subscription removes it, so nothing is hooked until someone subscribes.
        /// </summary>
        public IObservable<NSEvent> Clicked { get; private set; }

        // For exposing in the specific class so we don't include non-HoverImage specific event
        public event Action<NSEvent> MouseDownEvent;

        public HoverImageView(NSImage defaultImage, NSImage hoverImage, CGSize size)
        {
            if (defaultImage == null)
            {
                throw new ArgumentNullException(nameof(defaultImage));
            }

            if (hoverImage == null)
            {
                throw new ArgumentNullException(nameof(hoverImage));
            }

            _defaultImage = defaultImage;
            _hoverImage = hoverImage;

            // Order matters here. The image view setup sets this view's frame, and the tracking
            // area created next takes the current Bounds; before that the frame is empty.
            SetupImageView(size);
            SetupTrackingArea();
            SetupClickObservable();
        }

        void SetupImageView(CGSize size)
        {
            _imageView = new NSImageView()
            {
                Image = _defaultImage,
                Frame = new CGRect(CGPoint.Empty, size),
                ImageScaling = NSImageScale.ProportionallyUpOrDown,
                ImageAlignment = NSImageAlignment.Center,
                ImageFrameStyle = NSImageFrameStyle.None
            };

            AddSubview(_imageView);
            // Keeps the current origin and changes only the size, so the view matches the image
            // view placed at its own origin.
            Frame = new CGRect(Frame.Location, size);
        }

        void SetupTrackingArea()
        {
            // ActiveAlways keeps the hover swap working even when the window is not key, and owner
            // this routes enter and exit events to the overrides below.
            _trackingArea = new NSTrackingArea(
                Bounds,
                NSTrackingAreaOptions.MouseEnteredAndExited |
                NSTrackingAreaOptions.ActiveAlways,
                owner: this,
                userInfo: null
            );
            AddTrackingArea(_trackingArea);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            base.MouseEntered(theEvent);
            _imageView.Image = _hoverImage;
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            base.MouseExited(theEvent);
            _imageView.Image = _defaultImage;
        }

        void SetupClickObservable()
        {
            Clicked = Observable.FromEvent<Action<NSEvent>, NSEvent>(
                h => h,
                h => MouseDownEvent += h,
                h => MouseDownEvent -= h);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            base.MouseDown(theEvent);
            // The event fires after the base handler, with the same NSEvent, and reaches Clicked
            // subscribers synchronously.
            MouseDownEvent?.Invoke(theEvent);
        }

        /// <summary>
        /// Replaces the old area with one that matches the current Bounds, so the hover region
        /// keeps covering the whole view after a resize.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            _trackingArea = new NSTrackingArea(
                Bounds,
                NSTrackingAreaOptions.MouseEnteredAndExited |
                NSTrackingAreaOptions.ActiveAlways,
                owner: this,
                userInfo: null
            );
            AddTrackingArea(_trackingArea);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_trackingArea != null)
                {
                    RemoveTrackingArea(_trackingArea);
                    _trackingArea.Dispose();
                    _trackingArea = null;
                }

                _imageView?.Dispose();
                _imageView = null;

                // These are the images passed to the constructor, so callers must not use them
                // after this view is disposed.
                _defaultImage?.Dispose();
                _defaultImage = null;

                _hoverImage?.Dispose();
                _hoverImage = null;
            }

            base.Dispose(disposing);
        }
    }
}
