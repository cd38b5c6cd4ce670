/*
 * Configures NSTextField instances. WithLabelDefaults makes a field borderless, non-editable,
 * unselectable static text and returns it for chaining.
 */
using AppKit;

namespace Amazon.CloudDrive.UI.Utilities
{
	public static class NSTextFieldExtensions
	{
		public static NSTextField WithLabelDefaults (this NSTextField textField)
		{
			textField.Bezeled = false;
			textField.DrawsBackground = false;
			textField.Editable = false;
			textField.Selectable = false;
			return textField;
		}

		public static void SetIdentifier (this NSTextField textField, string identifier)
		{
			((NSView)textField).Identifier = identifier;
		}
	}
}
