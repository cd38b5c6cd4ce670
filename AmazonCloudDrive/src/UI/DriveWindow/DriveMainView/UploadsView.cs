/*
 * Draws the upload status row from left to right: a cloud icon, an item-count text, a middle-dot
 * separator and a secondary-coloured time-left text, all pinned to the right edge. The view holds
 * no logic of its own. Its owner pushes strings in through UpdateRemainingFilesText and
 * UpdateTimeRemainingText, and both reject null. All four subviews are built and constrained once
 * from the constructor, so the nullable fields are set before either update method can run.
 */
using System;
using AppKit;
using Amazon.CloudDrive.Helpers;
using System.Reactive.Disposables;
using Foundation;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView;

public class UploadsView : NSView
{
	private NSTextField? _uploadingText;
	private NSTextField? _dotSeparator;
	private NSTextField? _timeLeftText;
	private NSImageView? _uploadingCloud;
	private readonly CompositeDisposable _disposables = new CompositeDisposable();

	public UploadsView()
	{
		TranslatesAutoresizingMaskIntoConstraints = false;
		WantsLayer = true;
		InitializeView();
	}

	private void InitializeView()
	{
		_uploadingCloud = new NSImageView()
		{
			TranslatesAutoresizingMaskIntoConstraints = false,
			Identifier = "MainView_UploadingCloud_Icon",
			ImageAlignment = NSImageAlignment.Center,
			ImageFrameStyle = NSImageFrameStyle.None,
			Image = Images.Assets[ImageType.UploadingCloud]
		};

		_uploadingText = new NSTextField
		{
			TranslatesAutoresizingMaskIntoConstraints = false,
			Identifier = "MainView_UploadingItems_Text",
			Editable = false,
			Bordered = false,
			DrawsBackground = false,
			StringValue = "",
			Font = Amazon.CloudDrive.Helpers.UIExtensions.GetEmberFontOrDefault(14, Amazon.CloudDrive.Helpers.UIExtensions.FontWeight.Regular),
			TextColor = UIExtensions.PrimaryTextColor,
			LineBreakMode = NSLineBreakMode.TruncatingTail
		};

		_dotSeparator = new NSTextField
		{
			TranslatesAutoresizingMaskIntoConstraints = false,
			Editable = false,
			Bordered = false,
			DrawsBackground = false,
			StringValue = " · ",
			Font = Amazon.CloudDrive.Helpers.UIExtensions.GetEmberFontOrDefault(14, Amazon.CloudDrive.Helpers.UIExtensions.FontWeight.Regular),
			TextColor = UIExtensions.PrimaryTextColor
		};

		_timeLeftText = new NSTextField
		{
			TranslatesAutoresizingMaskIntoConstraints = false,
			Identifier = "MainView_TimeRemaining_Text",
			Editable = false,
			Bordered = false,
			DrawsBackground = false,
			StringValue = "",
			Font = Amazon.CloudDrive.Helpers.UIExtensions.GetEmberFontOrDefault(14, Amazon.CloudDrive.Helpers.UIExtensions.FontWeight.Regular),
			TextColor = UIExtensions.SecondaryTextColor,
			LineBreakMode = NSLineBreakMode.TruncatingTail
		};

		// A priority of 250 is below the usual default-high 750 of text fields. When the row is
		// too narrow, the time-left text is squeezed first and its tail is truncated.
		_timeLeftText.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);


		AddSubview(_uploadingCloud);
		AddSubview(_uploadingText);
		AddSubview(_dotSeparator);
		AddSubview(_timeLeftText);
		SetLayout();
	}

	private void SetLayout()
	{

		// The icon is exactly centred vertically, while the three text fields sit 2 points off the
		// centre. The icon's leading edge is only "greater than or equal" 8, so the chain is
		// anchored from the trailing edge. The time text sits 8 from the right, with 2-point gaps
		// back to the separator and the count text, then 14 points to a fixed 24×24 icon. Any
		// spare width ends up left of the icon.
		var constraint = new[]
		{
			 NSLayoutConstraint.Create(_uploadingCloud!, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY,
				1, 0),
			 NSLayoutConstraint.Create(_uploadingText!, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY,
				1, -2),
			NSLayoutConstraint.Create(_dotSeparator!, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY,
				1, -2),
			NSLayoutConstraint.Create(_timeLeftText!, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY,
				1, -2),
			NSLayoutConstraint.Create(_uploadingCloud!, NSLayoutAttribute.Leading, NSLayoutRelation.GreaterThanOrEqual, this, NSLayoutAttribute.Leading,
				1, 8),
			NSLayoutConstraint.Create(_uploadingCloud!, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _uploadingText, NSLayoutAttribute.Leading,
				1, -14),
			NSLayoutConstraint.Create(_uploadingText!, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _dotSeparator, NSLayoutAttribute.Leading, 
				1 , -2),
			NSLayoutConstraint.Create(_dotSeparator!, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _timeLeftText, NSLayoutAttribute.Leading,
				1, -2),
			 NSLayoutConstraint.Create(_timeLeftText!, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing,
				1, -8),
			NSLayoutConstraint.Create(_uploadingCloud!, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute,
				1, 24),
			NSLayoutConstraint.Create(_uploadingCloud!, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute,
				1, 24)

		};
		AddConstraints(constraint);
	}

	public void UpdateRemainingFilesText(string text)
	{
		if (text == null)
		{
			throw new ArgumentNullException(nameof(text), "[NullGuard] text is null.");
		}

		// An empty string shows as the plural message formatted with 0 instead of blank text; any
		// other value is shown as given.
		_uploadingText!.StringValue = string.IsNullOrEmpty(text) ? 
			string.Format(Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_uploading_item_plural_message, 0) :
			text;
	}

	public void UpdateTimeRemainingText(string timeRemaining)
	{
		if (timeRemaining == null)
		{
			throw new ArgumentNullException(nameof(timeRemaining), "[NullGuard] timeRemaining is null.");
		}

		// The same string goes into the tooltip, so the full value can still be read when the
		// field truncates it.
		_timeLeftText!.StringValue = _timeLeftText.ToolTip = timeRemaining;
	}

	protected override void Dispose(bool disposing)
	{
		if(disposing)
		{
			// Each field is disposed through a null-conditional call, and the base dispose runs
			// afterwards on both paths.
			_disposables?.Dispose();
			_uploadingText?.Dispose();
			_dotSeparator?.Dispose();
			_timeLeftText?.Dispose();
			_uploadingCloud?.Dispose();
		}
		base.Dispose(disposing);
	}
}
