/*
 * A plain view that fills its parent in both directions and does not accept dragged items.
 */
using AppKit;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView
{
    public class DriveTabItemView : XibLessView
    {
        public DriveTabItemView() { }

        public DriveTabItemView(CGRect frame) : base(frame) { }

        protected override void Initialize()
        {
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            UnregisterDraggedTypes();
        }
    }
}
