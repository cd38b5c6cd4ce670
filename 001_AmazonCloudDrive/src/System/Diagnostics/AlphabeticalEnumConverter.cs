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

            // Returns the Values collection cached by EnumConverter.
            return Values ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.ComponentModel.TypeConverter/StandardValuesCollection System.Diagnostics.AlphabeticalEnumConverter::GetStandardValues(System.ComponentModel.ITypeDescriptorContext)' is null.");
        }
    }
}
