/*
 * Provides an abstract base for layer-backed buttons that show a settable cursor over their whole
 * bounds and receive mouse enter and exit events. Both constructors run the same setup. The cursor
 * rectangle is rebuilt whenever AppKit resets cursor rects, and the tracking area is replaced on
 * each tracking update and released on dispose.
 */
using System;
using AppKit;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Controls
{
    public abstract class BaseDriveButton : NSButton
    {
        private NSTrackingArea _trackingArea;

        public BaseDriveButton(nint handle) : base(handle)
        {
            Initialize();
        }

        public BaseDriveButton()
        {
            Initialize();
        }

        public NSCursor Cursor { get; set; } = NSCursor.PointingHandCursor;

        private void Initialize()
        {
            // Opts out of autoresizing-mask constraints so the button is sized and placed by
            // explicit Auto Layout constraints.
            TranslatesAutoresizingMaskIntoConstraints = false;
            ClipsToBounds = true;
            WantsLayer = true;
            Layer.MasksToBounds = true;
        }

        public override void ResetCursorRects()
        {
            AddCursorRect(Bounds, Cursor);
            base.ResetCursorRects();
        }

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            if (_trackingArea != null)
                RemoveTrackingArea(_trackingArea);

            // Built from the current Bounds, so it is recreated here whenever AppKit asks for
            // tracking updates after the geometry changes.
            _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, this, null);

            AddTrackingArea(_trackingArea);
        }

        protected override void Dispose(bool disposing)
        {
            _trackingArea?.Dispose();
            _trackingArea = null;

            base.Dispose(disposing);
        }
    }
}
