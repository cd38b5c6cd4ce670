/*
 * Builds the overlay shown while items are dragged over the drive window. It has a tinted
 * backdrop, a centred bold heading and, under the heading, one option view built from the view
 * model's choose-folder option with its normal and active images. The constructor rejects a null
 * view model and then lays everything out once with constraints; nothing changes after that.
 * Disposal tears down whatever subviews the view holds at that moment.
 */
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Foundation;
using System;
using Amazon.CloudDrive.UI.DragDrop;

namespace Amazon.CloudDrive.UI.DriveWindow.DragDrop;
public class DragDropOverlayView : NSView
{
	private DragDropViewModel _viewModel;

	public DragDropOverlayView(DragDropViewModel viewModel)
	{
		// The view model must be set before Initialize runs, because Initialize reads
		// ChooseFolderOption from it straight away.
		_viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel), "[NullGuard] viewModel is null.");
		
		Initialize();
	}

	private void Initialize()
	{
		this.SetBackgroundColor(UIExtensions.OverlayBackground);
		// The container positions the overlay through constraints, so autoresizing-mask
		// translation is turned off here and on each subview.
		TranslatesAutoresizingMaskIntoConstraints = false;

		NSTextField headerText = new NSTextField()
		{
			TranslatesAutoresizingMaskIntoConstraints = false,
			StringValue = Strings.clouddrive_desktop_dragdrop_title,
			Alignment = NSTextAlignment.Center,
			Editable = false,
			TextColor = UIExtensions.OverlayTextColor,
			BackgroundColor = NSColor.Clear,
			Bordered = false,
			Font = NSFont.BoldSystemFontOfSize(20)
		};

		var chooseFolderOption = new StaticDragDropOptionView(_viewModel.ChooseFolderOption,
			Images.Assets[ImageType.DragDropChooseFolder],
			Images.Assets[ImageType.DragDropChooseFolderActive],
			Strings.clouddrive_desktop_dragdrop_choosefolder,
			"");
		

		var separator = new NSView() {TranslatesAutoresizingMaskIntoConstraints = false};
		separator.SetBackgroundColor(UIExtensions.OverlayTextColor);

		AddSubview(chooseFolderOption);
		AddSubview(headerText);

		// One 20-point inset serves every edge. The heading sits 20 below the top and 20 in from
		// both sides. The option sits 20 below the heading and 20 from the other three edges, so
		// it takes whatever height is left.
		float padding = 20;
		var constraints = new[]
		{
			NSLayoutConstraint.Create(headerText, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, padding),
			NSLayoutConstraint.Create(headerText, NSLayoutAttribute.Left, NSLayoutRelation.Equal, this, NSLayoutAttribute.Left, 1, padding),
			NSLayoutConstraint.Create(headerText, NSLayoutAttribute.Right, NSLayoutRelation.Equal, this, NSLayoutAttribute.Right, 1, -padding),

			NSLayoutConstraint.Create(chooseFolderOption, NSLayoutAttribute.Top, NSLayoutRelation.Equal, headerText, NSLayoutAttribute.Bottom, 1, padding),
			NSLayoutConstraint.Create(chooseFolderOption, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, -padding),
			NSLayoutConstraint.Create(chooseFolderOption, NSLayoutAttribute.Right, NSLayoutRelation.Equal, this, NSLayoutAttribute.Right, 1, -padding),
			NSLayoutConstraint.Create(chooseFolderOption, NSLayoutAttribute.Left, NSLayoutRelation.Equal, this, NSLayoutAttribute.Left, 1, padding),
		};
		AddConstraints(constraints);
	}

	protected override void Dispose(bool disposing)
	{
		if(disposing)
		{
			// Subviews are disposed first and only then detached; the base dispose runs last on
			// both the disposing and finalizer paths.
			foreach (var subview in Subviews)
			{
				subview.Dispose();
			}
			this.RemoveAllSubviews();
		}
		base.Dispose(disposing);
	}
}
