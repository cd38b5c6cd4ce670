/*
 * Supplies an enum's standard values ordered by their converted text rather than by numeric value,
 * computing the list once and reusing it from the inherited cache.
 */
using System.ComponentModel;

namespace System.Diagnostics
{
    internal sealed class AlphabeticalEnumConverter : EnumConverter
    {
        public AlphabeticalEnumConverter(Type type) : base(type)
        {
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context", "[NullGuard] context is null.");

            // Fills the Values collection cached by EnumConverter, sorted by name, on first use.
            if (Values == null)
            {
                Array objValues = Enum.GetValues(EnumType);
                string[] names = new string[objValues.Length];
                for (int i = 0; i < names.Length; i++)
                    names[i] = ConvertToString(context, objValues.GetValue(i));
                // Sorting names as keys reorders objValues in step, so for values {B=0, A=1} the
                // result is [A, B].
                Array.Sort(names, objValues, null);
                Values = new TypeConverter.StandardValuesCollection(objValues);
            }
            return Values ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.ComponentModel.TypeConverter/StandardValuesCollection System.Diagnostics.AlphabeticalEnumConverter::GetStandardValues(System.ComponentModel.ITypeDescriptorContext)' is null.");
        }
    }
}
