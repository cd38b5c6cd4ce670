/*
 * Abstract NSObject base; subclasses must handle mouse-entered and mouse-exited events.
 */
using AppKit;
using Foundation;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Controls
{
	public abstract class ViewTrackingAreaDelegate : NSObject
	{
		protected ViewTrackingAreaDelegate()
		{
		}

		public abstract void OnMouseEntered(NSEvent mouseEvent);
		public abstract void OnMouseExited(NSEvent mouseEvent);
	}
}
