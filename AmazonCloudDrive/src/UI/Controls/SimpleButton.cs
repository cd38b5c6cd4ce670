/*
 * A borderless, untitled button whose layer opacity reflects whether it is enabled and whether the
 * mouse is over it. Opacity is worked out on each draw from the current mouse location, while the
 * enter and exit handlers only ask for a redraw. PreventMouseUpPropagation can swallow mouse-up
 * before the base class sees it.
 */
namespace Amazon.CloudDrive.UI.Controls
{
    using System;

    using AppKit;

    using CoreGraphics;

    public class SimpleButton : BaseDriveButton
    {
        private bool _mouseIn;

        /// <summary>
        /// All three opacities default to 1, so opacity changes only once callers set them.
        /// </summary>
        public float DisabledOpacity { get; set; } = 1;
        public float MouseEnteredOpacity { get; set; } = 1;
        public float Opacity { get; set; } = 1;

        public SimpleButton()
        {
            Initialize();
        }

        public bool PreventMouseUpPropagation { get; set; }

        public override void DrawRect(CGRect dirtyRect)
        {
            // The pointer location is read in window coordinates, converted to view coordinates,
            // and tested against Bounds. This way hover stays correct even if an enter or exit
            // event is missed.
            _mouseIn = IsMouseInRect(ConvertPointFromView(Window.MouseLocationOutsideOfEventStream, null), Bounds);
            // Disabled uses DisabledOpacity. Enabled uses MouseEnteredOpacity while hovered and
            // Opacity otherwise.
            Layer.Opacity = (Enabled) ? (_mouseIn ? MouseEnteredOpacity : Opacity) : DisabledOpacity;

            base.DrawRect(dirtyRect);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent is null) throw new ArgumentNullException(nameof(theEvent));

            base.MouseEntered(theEvent);
            // Asking for a redraw makes DrawRect re-check the mouse position and update the
            // opacity.
            NeedsDisplay = true;
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent is null) throw new ArgumentNullException(nameof(theEvent));

            base.MouseExited(theEvent);
            NeedsDisplay = true;
        }

        public override void MouseUp(NSEvent theEvent)
        {
            if (theEvent is null) throw new ArgumentNullException(nameof(theEvent));

            // When this flag is set, the mouse-up returns here and the base class never sees it.
            if (PreventMouseUpPropagation)
            {
                return;
            }

            base.MouseUp(theEvent);
        }
        
        private void Initialize()
        {
            Bordered = false;
            Title = string.Empty;
        }
    }
}
