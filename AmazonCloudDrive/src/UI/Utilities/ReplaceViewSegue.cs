/*
 * Storyboard segue that swaps a window's content. Perform makes the destination the window's
 * content view controller, then detaches the source from its parent. If either controller isn't an
 * NSViewController, it reports through Assume.ShouldNotHappen and leaves the window unchanged.
 */
using System;
using AppKit;
using Foundation;

namespace Amazon.CloudDrive.UI.Utilities
{
	[Register("ReplaceViewSegue")]
	public class ReplaceViewSegue : NSStoryboardSegue
	{
		public ReplaceViewSegue ()
		{ }

		public ReplaceViewSegue (string identifier, NSObject sourceController, NSObject destinationController)
			: base(identifier, sourceController, destinationController)
		{ }

		public ReplaceViewSegue (IntPtr handle)
			: base(handle)
		{ }

		public ReplaceViewSegue (NSObjectFlag x)
			: base(x)
		{ }

		public override void Perform ()
		{
			var source = SourceController as NSViewController;
			var destination = DestinationController as NSViewController;
			if (source == null || destination == null)
			{
				Assume.ShouldNotHappen("ReplaceViewSegue failed!");
				return;
			}
			source.View.Window.ContentViewController = destination;
			source.RemoveFromParentViewController();
		}
	}
}
