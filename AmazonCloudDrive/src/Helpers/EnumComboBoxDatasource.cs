/*
 * Feeds a combo box with the members of an enum type and shows each one's localized description. A
 * row index is the position of the name in the list built once in the constructor, and both
 * lookups map between that index and the shown text.
 */
namespace Amazon.CloudDrive.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using AppKit;
    using Foundation;

    using Amazon.CloudDrive.Resources;

    public class EnumComboBoxDatasource<TEnum> : NSComboBoxDataSource
        where TEnum : struct
    {
        private readonly List<string> _source;

        public EnumComboBoxDatasource()
        {
            // GetEnumNames throws if TEnum is a struct that is not an enum.
            _source = typeof(TEnum).GetEnumNames().ToList();
        }

        public override nint IndexOfItem(NSComboBox comboBox, string value)
        {
            if (comboBox == null) throw new ArgumentNullException("comboBox");
            if (value == null) throw new ArgumentNullException("value");

            // The lookup ignores case and compares against the raw enum names and the localized
            // display text. It returns -1 if there is no match.
            return _source.FindIndex(n => n.Equals(value, StringComparison.InvariantCultureIgnoreCase)
                || string.Equals(LocalizedName(n), value, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Returns the localized description when the name parses as TEnum, and the name itself
        /// otherwise.
        /// </summary>
        private static string LocalizedName(string name)
        {
            TEnum type;
            return Enum.TryParse(name, out type) ? Strings.Localize(type.GetDescription()) : name;
        }

        public override nint ItemCount(NSComboBox comboBox)
        {
            if (comboBox == null) throw new ArgumentNullException("comboBox");

            return _source.Count;
        }

        public override NSObject ObjectValueForItem(NSComboBox comboBox, nint index)
        {
            if (comboBox == null) throw new ArgumentNullException("comboBox");

            TEnum type;
            // The index is cast to int and used on the list directly, so an index outside the list
            // throws ArgumentOutOfRangeException from the list indexer before any parsing happens.
            if (!Enum.TryParse(_source[(int)index], out type))
            {
                throw new InvalidOperationException("Failed to parse enum");
            }
            var localized = Strings.Localize(type.GetDescription());
            return NSObject.FromObject(localized) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Foundation.NSObject Amazon.CloudDrive.Helpers.EnumComboBoxDatasource`1::ObjectValueForItem(AppKit.NSComboBox,System.IntPtr)' is null.");
        }
    }
}
