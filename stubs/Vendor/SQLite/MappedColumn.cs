// Stand-in for the 4-argument TableMapping.Column(prop, setFunc, getFunc, flags) of the sqlite-net fork the app was built with:
// sqlite-net-pcl's Column takes no accessors, so this column is built on a MappedProperty that runs them; sqlite-net-pcl
// takes the rest (name, type, keys, indices) from the property's attributes, and the [Default] value is added here.
using System;
using System.Globalization;
using System.Reflection;

namespace SQLite
{
    public class MappedColumn : TableMapping.Column
    {
        public MappedColumn(PropertyInfo property, Action<PropertyInfo, object, object> setFunc, Func<PropertyInfo, object, object> getFunc, CreateFlags createFlags = CreateFlags.None)
            : this(new MappedProperty(property, setFunc, getFunc), createFlags)
        {
        }

        private MappedColumn(MappedProperty property, CreateFlags createFlags)
            : base(property, createFlags)
        {
            Property = property;
            property.ColumnBuilt = true;

            // The [Default] value goes in the table's SQL: the collation is the one text sqlite-net-pcl writes after a column's type.
            var value = property.GetCustomAttribute<DefaultAttribute>()?.Value;
            if (value != null)
                typeof(TableMapping.Column).GetProperty(nameof(Collation)).SetValue(this,
                    $"{(string.IsNullOrEmpty(Collation) ? "binary" : Collation)} default {(value is string text ? $"'{text.Replace("'", "''")}'" : Convert.ToInt64(value, CultureInfo.InvariantCulture))}");
        }

        internal MappedProperty Property { get; }
    }
}
