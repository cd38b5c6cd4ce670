/*
 * Builds an 11-point borderless, read-only text field in the constructor, pins it with Auto Layout
 * inside the view, exposes its text through Tooltip, and releases it on dispose.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.MenuBar
{
	/// <summary>
	/// This view shows a single line of small tooltip text with a 3-point inset.
	/// </summary>
	public class MenuBarToolTipView : NSView
	{
		private NSTextField _tooltip;

		public MenuBarToolTipView()
		{
			Initialize();
		}

		public string Tooltip
		{
			// Using this after Dispose throws, because _tooltip is set to null there.
			get { return _tooltip.StringValue; }
			set { _tooltip.StringValue = value; }
		}

		private void Initialize()
		{
            // Tooltip
			var font = NSFont.SystemFontOfSize(11f);
			// Autoresizing masks are turned off so that only the constraints added below place the
			// field.
			_tooltip = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Identifier = "_tooltip",
				BackgroundColor = NSColor.Clear,
				Bordered = false,
				Editable = false,
				Selectable = false,
				Font = font,
				TextColor = UIExtensions.PrimaryTextColor
			};

			AddSubview(_tooltip);

			// Trailing and bottom use GreaterThanOrEqual, so the view can be wider or taller than
			// the text but keeps at least 3 points around it; the view's height is capped at 20.
			AddConstraints(new[]
			{
                // Tooltip
                NSLayoutConstraint.Create(_tooltip,NSLayoutAttribute.Top,NSLayoutRelation.Equal,this,NSLayoutAttribute.Top,1f,3),
				NSLayoutConstraint.Create(_tooltip,NSLayoutAttribute.Leading,NSLayoutRelation.Equal,this,NSLayoutAttribute.Leading,1f,3),
				NSLayoutConstraint.Create(this,NSLayoutAttribute.Trailing,NSLayoutRelation.GreaterThanOrEqual,_tooltip,NSLayoutAttribute.Trailing,1f,3),
				NSLayoutConstraint.Create(this,NSLayoutAttribute.Bottom,NSLayoutRelation.GreaterThanOrEqual,_tooltip,NSLayoutAttribute.Bottom,1f,3),
				NSLayoutConstraint.Create(this,NSLayoutAttribute.Height,NSLayoutRelation.LessThanOrEqual,null,NSLayoutAttribute.NoAttribute,1f,20)
			});
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_tooltip?.Dispose();
				// Clearing the field makes a second Dispose call skip the release through the null
				// check.
				_tooltip = null;
			}
			base.Dispose(disposing);
		}
	}
}
