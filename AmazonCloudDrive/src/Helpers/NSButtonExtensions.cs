/*
 * Adds NSButton helpers that read and write the cell state as a boolean and assign an identifier;
 * each helper rejects a null button.
 */
using System;
using AppKit;
using NullGuard;

namespace Amazon.CloudDrive.Helpers
{
    public static class NSButtonExtensions
    {
        /// <summary>
        /// Only On maps to true, so both Mixed and Off read as false.
        /// </summary>
        public static bool ToBoolean(this NSCellStateValue cellStateValue) =>
            cellStateValue == NSCellStateValue.On;

        public static bool IsSelected(this NSButton button)
        {
            if (button == null) throw new ArgumentNullException(nameof(button));
            return button.State.ToBoolean();
        }

        public static void SetSelected(this NSButton button, bool selected)
        {
            if (button == null) throw new ArgumentNullException(nameof(button));
            // Only ever writes On or Off, never Mixed.
            button.State = selected ? NSCellStateValue.On : NSCellStateValue.Off;
        }
        
        /// <summary>
        /// A null identifier throws rather than clearing the identifier.
        /// </summary>
        public static void SetIdentifier(this NSButton button, [AllowNull] string identifier)
        {
            if (button == null) throw new ArgumentNullException(nameof(button));
            if (identifier == null) throw new ArgumentNullException(nameof(identifier));
            button.Identifier = identifier;
        }
    }
}
