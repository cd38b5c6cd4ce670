/*
 * Shows a blocking layer while dropped files are scanned: a tinted backdrop with a spinning
 * indicator above a centred bold scanning heading. It swallows mouse-down events and sets the
 * arrow cursor over its whole bounds, so views underneath get no clicks while it is shown.
 */
using System;
using AppKit;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using static Amazon.CloudDrive.UI.Utilities.ConstraintExtensions;

namespace Amazon.CloudDrive.UI.DriveWindow.DragDrop;
public class DragDropScanningOverlay : NSView
{

	public DragDropScanningOverlay()
	{
		Initialize();
	}

	public override void MouseDown(NSEvent theEvent)
	{
		// Because base MouseDown is never called, the click is not passed on to the next
		// responder.
		if (theEvent == null)
		{
			throw new ArgumentNullException(nameof(theEvent), "[NullGuard] theEvent is null.");
		}

		//Do nothing.  Eat up click.
	}

	private void Initialize()
	{
		this.SetBackgroundColor(UIExtensions.OverlayScanningBackground);
		TranslatesAutoresizingMaskIntoConstraints = false;

		NSTextField headerText = new NSTextField()
		{
			TranslatesAutoresizingMaskIntoConstraints = false,
			StringValue = Strings.clouddrive_desktop_dragdrop_scanningfiles,
			Alignment = NSTextAlignment.Center,
			Editable = false,
			TextColor = UIExtensions.PrimaryTextColor,
			BackgroundColor = NSColor.Clear,
			Bordered = false,
			Font = NSFont.BoldSystemFontOfSize(20)
		};

		var spinner = new ColoredProgressIndicator();
		spinner.SetColor(UIExtensions.PrimaryTextColor);

		AddSubview(headerText);
		AddSubview(spinner);

		var constraints = new[]
		{
			headerText.CenteredHorizontally(this),
			headerText.CenteredVertically(this),
			spinner.CenteredHorizontally(this),
			spinner.Above(headerText).Plus(-10)
		};

		// The spinner is started once here, and nothing in this class stops it.
		spinner.StartAnimation(null);
		AddConstraints(constraints);
	}

	public override void ResetCursorRects()
	{
		// The arrow cursor is registered over the full bounds before the base handling runs.
		AddCursorRect(Bounds, NSCursor.ArrowCursor);
		base.ResetCursorRects();
	}
}
