/*
 * Two AppKit views, a plain view and a progress indicator, that turn on layer backing in every
 * constructor and clip their drawing to their own bounds, so that content and filters never paint
 * outside the view's frame.
 */
namespace Amazon.CloudDrive.UI.Controls
{
    using System;

    using AppKit;

    using Foundation;

    public class ClippedNSView : NSView
    {
        public ClippedNSView()
        {
            ClipsToBounds = true;
            WantsLayer = true;
            // WantsLayer has to be turned on before this line, because it is what gives the view
            // the Layer that is used here.
            Layer.MasksToBounds = true;
        }
    }

    public class ClippedProgressIndicator : NSProgressIndicator
    {
        public ClippedProgressIndicator()
        {
            ClipsToBounds = true;
            WantsLayer = true;
            Layer.MasksToBounds = true;
        }

        public ClippedProgressIndicator(IntPtr handle) : base(handle)
        {
            ClipsToBounds = true;
            WantsLayer = true;
            Layer.MasksToBounds = true;
        }

        [Export("initWithCoder:")]
        public ClippedProgressIndicator(NSCoder coder) : base(coder)
        {
            // The coder is checked here, but the base constructor has already received it by this
            // point.
            if (coder is null) throw new ArgumentNullException(nameof(coder));

            ClipsToBounds = true;
            WantsLayer = true;
            Layer.MasksToBounds = true;
        }
    }
}
